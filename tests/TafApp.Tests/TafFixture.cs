/*
 * Starts TAF once per test collection: Start builds a TafVC from TpsConfiguration.xml on a new STA
 * thread, runs its main form there, and waits for the STARTUPREADY reflector message. Vc, Frame
 * and Site are read from the instance that the latest Start created, and Ui runs work on that
 * thread through Invoke. Raise calls a control's protected On handler by reflection. TestTac is
 * the plain TAC that the tests launch.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwk;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using Xunit;

namespace TafApp.Tests
{
    /// <summary>
    /// Runs TAF through TafVC with the shipped configuration on a UI thread of its own.
    /// </summary>
    public sealed class TafFixture
    {
        /// <summary>
        /// The thread that runs the message loop of the current frame; Start replaces it.
        /// </summary>
        private Thread _ui;

        public TafFixture()
        {
            Start();
        }

        internal TafVC Vc { get; private set; }

        /// <summary>
        /// Read again on each access, so it follows the frame of the latest Start.
        /// </summary>
        internal MainFrame Frame
        {
            get { return (MainFrame)Vc.MainVCform; }
        }

        internal SiteServices Site
        {
            get { return Frame.RuntimeEnvironment.RuntimeEngine.SiteServices; }
        }

        internal void Start()
        {
            // The subscription is made before the thread starts so that the STARTUPREADY message
            // cannot be missed.
            ManualResetEvent ready = new ManualResetEvent(false);
            TafReflectorEventHandler handler = delegate { ready.Set(); };
            TafReflector.SubscribeCategory(this, handler, new[] { "STARTUPREADY" });
            _ui = new Thread(delegate()
            {
                // Created on the new thread so that TAF's windows belong to the thread that runs
                // their loop.
                Vc = new TafVC(Path.GetFullPath("TpsConfiguration.xml"));
                Application.Run(Vc.MainVCform);
            });
            // Windows Forms needs a single-threaded apartment.
            _ui.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the test process alive after the tests end.
            _ui.IsBackground = true;
            _ui.Start();
            Assert.True(ready.WaitOne(30000), "TAF did not start");
            TafReflector.UnsubscribeCategory(this, handler, new[] { "STARTUPREADY" });
        }

        internal bool WaitForExit()
        {
            // Gives the UI thread 10 s to end; false if it is still running.
            return _ui.Join(10000);
        }

        internal T Ui<T>(Func<T> function)
        {
            // Invoke blocks until the function has run on the UI thread and returns its result as
            // an object.
            return (T)Frame.Invoke(function);
        }

        internal void Ui(Action action)
        {
            Frame.Invoke(action);
        }

        /// <summary>
        /// Calls a protected handler of a control, as the window does for a click.
        /// </summary>
        internal static void Raise(Control control, string method, EventArgs e)
        {
            // Instance and NonPublic binding find protected handlers such as OnClick.
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }
    }

    /// <summary>
    /// xUnit gives one TafFixture to every class in the "TAF" collection and runs those classes one
    /// at a time.
    /// </summary>
    [CollectionDefinition("TAF")]
    public sealed class TafCollection : ICollectionFixture<TafFixture>
    {
    }

    /// <summary>
    /// A TAC of the tests: it keeps the site that it is installed with, and is a dialog.
    /// </summary>
    public class TestTac : Control, ITafTPAppControl, ITacDialog
    {
        public TestTac()
        {
            // Sets a fixed 200x100 size.
            Size = new System.Drawing.Size(200, 100);
        }

        public object TafSite { get; private set; }

        public object DialogResultObject
        {
            // Always returns "done" as the dialog result.
            get { return "done"; }
        }

        public override string ToString()
        {
            return GetType().FullName;
        }

        /// <summary>
        /// Keeps the site so that tests can reach it through TafSite.
        /// </summary>
        public void Install(object site, object initData)
        {
            TafSite = site;
        }
    }
}
