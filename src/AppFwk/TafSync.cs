/*
 * Writes marker files on Windows CE so that processes outside the framework can see startup
 * progress: "tafOK.txt" once the framework has started, and "tafGUI.txt" when it takes charge of
 * the GUI. Both are created in a "tps" folder relative to the working directory. Errors are only
 * traced, and on other platforms the calls do nothing.
 */
using System;
using System.Resources;
using System.Windows.Forms;
using System.IO;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk
{
    internal class TafSync
    {
        #region Construction
        /// <summary>
        /// The private constructor means the class is used only through its static methods.
        /// </summary>
        private TafSync() {}
        #endregion
        #region Members
        
        private const string _tps = "tps";

        #region Synchronization

        internal static void SynchronizeStarted()
        {
            try
            {
                // For CE only
                if( Environment.OSVersion.Platform == PlatformID.WinCE )
                {
                    if( !Directory.Exists(_tps) )
                    {
                        Directory.CreateDirectory( _tps );
                    }
                    // File.Create overwrites an existing marker, and the stream is closed at once
                    // so that only the file's existence carries the signal.
                    FileStream fs = File.Create( "tps/tafOK.txt" );
                    fs.Close();
                }
            }
            catch( Exception ex )
            {
                ExceptionHelp.TraceUnhandledSystemExceptions( "TafApp.cs/TafSync", "SynchronizeStarted", ex );
            }
        }
        
        internal static void SynchronizeResponsible4GUI()
        {
            try
            {
                // For CE only
                if( Environment.OSVersion.Platform == PlatformID.WinCE )
                {
                    if( !Directory.Exists(_tps) )
                    {
                        Directory.CreateDirectory( _tps );
                    }
                    // Same pattern as the started marker, with a different file name.
                    FileStream fs = File.Create( "tps/tafGUI.txt" );
                    fs.Close();
                }
            }
            catch( Exception ex )
            {
                ExceptionHelp.TraceUnhandledSystemExceptions( "TafApp.cs/TafSync", "SynchronizeResponsible4GUI", ex );
            }
        }
        #endregion
        #endregion
        #region Methods
        #endregion
        #region Accessor Members
        #endregion
    }
}
