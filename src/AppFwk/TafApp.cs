/*
 * Starts the framework process and keeps its shared state. Main reads the configuration path and
 * device platform from the arguments, then builds a TafApp that stores the path and creates the
 * main frame in static fields, and then starts that frame. Exceptions that escape startup are
 * logged, shown in a localized message box and followed by a device reset. The static MainFrame,
 * ActiveControl and ResourceManager accessors give other classes, and Main's error path, access to
 * that state.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.IO;
using DRAVEVIO.Robotics.Dcl;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk
{
    public class TafApp
    {
        #region Members
        
        /// <summary>
        /// Static, so the one frame created by the constructor is what SiteServices reaches through
        /// TafApp.MainFrame.
        /// </summary>
        protected static MainFrame _MainFrame;
        private static string _appConfigFilePath;

        #endregion

        #region Construction
        protected TafApp( string appConfigFilePath )
        {
            try 
            {
                // The path is stored before the frame is built, so AppConfigFilePath is already
                // set while MainFrame is being constructed.
                _appConfigFilePath = appConfigFilePath;
                _MainFrame = new MainFrame();
            }
            catch( Exception ex ) 
            {
                // A failed frame construction is reported here and leaves _MainFrame unset, and
                // Start then shows its message box instead of starting.
                ExceptionHelp.GenerateException( this, "TafApp", ex );
            }
        }
        #endregion

        #region Accessor Members

        internal static MainFrame MainFrame
        {
            get { return _MainFrame; }
        }

        internal static string AppConfigFilePath
        {
            get { return _appConfigFilePath; }
        }

        #endregion

        #region Private Methods
        
        private void Start()
        {
            try
            {
                if(_MainFrame != null)
                {
                    _MainFrame.Start();
                }
                else
                {
                    MessageBox.Show( "Couldn't start the Teach Pendant Application Framework!", "TAF" );
                }
            }
            catch( Exception ex )
            {
                ExceptionHelp.GenerateException( this, "Start", ex );
            }
        }
        #endregion

        #region Static public methods
        
        #region Properties

        /// <summary>
        /// Get the name of the control that is currently running. If there is no active control then a string.empty is returned.
        /// </summary>
        public static string ActiveControl
        {
            get
            {
                string activeControl = string.Empty;
                try
                {
                    activeControl = RuntimeEnvironment.ActiveTac;
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( "TafApp", "get ActiveControl", ex );
                }
                return activeControl;
            }
        }

        /// <summary>
        /// Get the TAF resource manager.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                ResourceManager resourceManager = null;
                try
                {
                    // If any link in this chain is missing or throws, the error is reported and
                    // null is returned.
                    resourceManager = _MainFrame.RuntimeEnvironment.RuntimeEngine.TafComponentManager.ResourceManager;
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( "TafApp", "get ResourceManager", ex );
                }
                return resourceManager;
            }
        }

        #endregion

        #region Public Synchronization methods
        public static void Synchronize()
        {
            try
            {
                // Forwards to TafSync, which writes a marker file on Windows CE only.
                TafSync.SynchronizeResponsible4GUI();
            }
            catch( Exception ex )
            {
                ExceptionHelp.TraceUnhandledSystemExceptions( "TafApp", "Synchronize", ex );
            }
        }
        #endregion

        #endregion
        #region Application Entry Point
        
        private static int Main( string[] args )
        {
            try
            {
                try
                {
                    NetTrace.Write( "[Taf] Main [{0} ms]\n", System.Environment.TickCount );
                    NetTrace.Write( "[Taf] OS version: {0}\n", System.Environment.OSVersion.ToString() );
                    NetTrace.Write( "[Taf] Runtime version: {0}\n", System.Environment.Version.ToString() );

                    Thread.CurrentThread.Name = "TafMain";

                    string tpConfigFilePath;
                    // With no arguments the configuration file is taken from the executable's
                    // directory, for example "\Program\TpsConfiguration.xml" for an assembly in
                    // "\Program".
                    if( args.Length == 0 )
                    {
                        tpConfigFilePath = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ) +
                            "/TpsConfiguration.xml";
                    }
                    else
                    {
                        tpConfigFilePath = args[0];
                    }

                    // The second argument selects the device platform, and any text not in the
                    // list falls into the else branch below.
                    if(args.Length > 1)
                    {
                        if(args[1] == "SxTPU1.0")
                        {
                            DclBase.Platform = DevicePlatform.TPUSx1_0;
                        }
                        else if(args[1] == "SxTPU2.0")
                        {
                            DclBase.Platform = DevicePlatform.TPUSx2_0;
                        }
                        else if(args[1] == "SxTPU3.0")
                        {
                            DclBase.Platform = DevicePlatform.TPUSx3_0;
                        }
                        else
                        {
                            NetTrace.Write("[Taf] Unexpected Platform '{0}' - SxTPU2 assumed\n", args[1]);
                            DclBase.Platform = DevicePlatform.TPUSx3_0;
                        }
                    }
                    else
                    {
                        // If no platform is specified, SxTPU2 is used as default. This is to make sure we have 
                        // backward compatibility with old projects. This is done so old backups etc must not be
                        // updated. This means that the project where start parameters are specified must specifiy
                        // SxTPU1 for SWAT if SxTPU1 should be used.
                        NetTrace.Write("[Taf] No platform specified - SxTPU2 assumed\n");
                        DclBase.Platform = DevicePlatform.TPUSx2_0;
                    }
                    // The platform is set before the app is constructed, so MainFrame is created
                    // with the platform already chosen.
                    TafApp app = new TafApp( tpConfigFilePath );
                    app.Start();
                }
                catch( InternalException ex )
                {
                    // These two reasons are handled by resetting the device instead of reporting
                    // an error; any other InternalException goes on to the outer handler.
                    if( ex.Reason == InternalException.ProblemReason.TPU_SHOULD_RESTART || ex.Reason == InternalException.ProblemReason.RUNNING_IN_SIMULATOR )
                    {
                        TPU.Reset();
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
            catch( Exception ex )
            {
                String exString = ex.ToString();

                // During a warm start the device is reset right after the trace, with a short
                // pause before the reset.
                if( DclBase.WarmStart )
                {
                    NetTrace.Write("[Taf] TafApp.Main - Unhandled exception during warmstart: {0}\n", exString);
                    Thread.Sleep( 500 );
                    TPU.Reset();
                }

                ExceptionHelp.TafException( "TafApp.cs", "Main", ex );
                try
                {
                    Synchronize();
                    ResourceManager rm = ResourceManager;
                    // ActiveControl is read again inside the expression, and a null name is shown
                    // as the text "null".
                    String activeControl = ActiveControl != null ? ActiveControl : "null";
                    // The third placeholder gets managed memory in kilobytes, for example
                    // 3,145,728 bytes / 1024 = 3072.
                    String message = String.Format( rm.GetString( "COMMON_TXT_UNEXPECTEDMESSAGE" ), exString, activeControl , GC.GetTotalMemory( false ) / 1024 );
                    String title = rm.GetString( "COMMON_TXT_UNEXPECTEDTITLE" );
                    TafMessageBox( message, title );
                }
                catch( Exception e )
                {
                    NetTrace.Write( "[Taf] New exception caught in TafApp.cs/Main (2): {0}\n", e.ToString() );
                    TafMessageBox( exString, "Unexpected error" );
                }
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// Shows a blocking error box and resets the device once the user dismisses it, so each
        /// path that calls this ends in a reset.
        /// </summary>
        private static void TafMessageBox(string message, string title)
        {
            // Use native windows message box to ensure that program stack can handle it (TpsViewRapid is not running)
            MessageBox.Show( message, title, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1 );
            NetTrace.Write("[Taf] Restart request made from TafApp.cs/Main.\n");
            // Restart completely if we get an exception in the control that started the runtime. This will close the
            // client server communication and probably this will happen anyway
            TPU.Reset();
        }
    }
}
