/*
 * Builds the pieces of the application runtime and starts it. The constructor creates a component
 * manager from the application's config file path, a master, and site services that wrap both.
 * `Start` initializes the master with the site services, the owning `RuntimeEnvironment` and the
 * component manager. It then creates the app root item, and creates the system items only if that
 * succeeded. Either failure shows a message box and makes `Start` return false.
 */
namespace DRAVEVIO.Robotics.WinCore.TPAppFwk
{
    using System;
    using DRAVEVIO.Robotics.Dcl;
    using DRAVEVIO.Robotics.WinCore.TPAppFwk.Runtime;
    using System.Windows.Forms;

    internal sealed class RuntimeEngine
    {
        private readonly TafMaster _tafMaster;
        private readonly SiteServices _siteServices;
        private readonly TafComponentManager _tafComponentManager;
        private readonly RuntimeEnvironment _runtimeEnvironment;

        internal RuntimeEngine(RuntimeEnvironment rtenv)
        {
            try
            {
                _runtimeEnvironment = rtenv;
                // The component manager and master are created before `SiteServices` because its
                // constructor takes both.
                _tafComponentManager = new TafComponentManager(TafApp.AppConfigFilePath);
                _tafMaster = new TafMaster();
                _siteServices = new SiteServices(_tafMaster, _tafComponentManager);
            }
            catch (Exception exc)
            {
                // If any constructor call throws, the fields assigned after it stay null, and
                // `Start` then skips its work when the master is null and returns false.
                ExceptionHelp.GenerateException(this, "RuntimeEngine", exc);
            }
        }

        internal SiteServices SiteServices
        {
            get
            {
                return _siteServices;
            }
        }

        internal ITafMaster TafMaster 
        {
            get
            {
                return _tafMaster;
            }
        }

        internal ITafComponentManager TafComponentManager
        {
            get
            {
                return _tafComponentManager;
            }
        }

        internal bool Start()
        {
            // Stays false when the master is null or a step throws, so the caller sees a failed
            // start.
            bool result = false;

            try
            {
                ITafMaster master = _tafMaster;

                if (master != null)
                {
                    // The master gets its collaborators here, before any item creation below.
                    master.Initialize(_siteServices, _runtimeEnvironment, _tafComponentManager);

                    // Writes the system tick count in milliseconds to the trace, so the time when
                    // root item creation starts can be read from the log.
                    NetTrace.Write("[Taf] CreateAppRootItem - [{0}]\n", System.Environment.TickCount);
                    result = master.CreateAppRootItem();

                    if (result)
                    {
                        // System items are attempted only after the root item was created; a
                        // failure here still leaves the root item in place.
                        result = master.CreateSystemItems();

                        if (!result)
                        {
                            MessageBox.Show("Couldn't create all configured system items!\nPlease check the configuration of the application.", "TAF");
                        }
                    }
                    else
                    {
                        MessageBox.Show("Couldn't create the configured AppRootCtrl!\nPlease check the configuration of the application.", "TAF");
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "Start", exc);
            }

            return result;
        }
    }
}
