using System;
using System.IO;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.WinCore.TPAppFwk;

namespace TafVCHost
{
    /// <summary>
    /// A virtual-controller host: it runs TAF in its own process with the shipped configuration.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Runs TAF on the device version of the first argument (2 or 3).
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                TafVC taf = new TafVC(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TpsConfiguration.xml"));
                if (args.Length > 0)
                {
                    taf.DeviceVersion = int.Parse(args[0]);
                }
                Application.Run(taf.MainVCform);
            }
            catch (Exception ex)
            {
                ExceptionHelp.TafException("Program.cs", "Main", ex);
            }
        }
    }
}
