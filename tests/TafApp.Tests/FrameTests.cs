/*
 * Tests the main frame of a TAF instance that TafFixture runs on its own UI thread, plus one test
 * that starts TafApp.exe as a separate process. Most tests call site services or send reflector
 * messages inside _taf.Ui and then check the frame's panels, close button and background image.
 * All tests share one running frame, so each test undoes what it changes: it closes the TACs it
 * launched, resets the close button, restores the platform, or restarts TAF after shutting it
 * down. DeviceVersion, the configuration lists and the reflector subscription are checked from the
 * test thread instead.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.WinCore.TPAppFwk;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Controls;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using Xunit;

namespace TafApp.Tests
{
    /// <summary>
    /// The main frame: start, close button, enable states, images, messages, site services and shut-down.
    /// </summary>
    [Collection("TAF")]
    public class FrameTests
    {
        /// <summary>
        /// Shared with every test class in the "TAF" collection, so the frame found here may be one
        /// that an earlier test restarted.
        /// </summary>
        private readonly TafFixture _taf;
        /// <summary>
        /// Counts the TEST messages that Count receives; xUnit makes a new instance for each test,
        /// so the count starts at zero.
        /// </summary>
        private int _received;

        public FrameTests(TafFixture taf)
        {
            _taf = taf;
        }

        /// <summary>
        /// Gets the frame's panel that holds containers of the given type, through the frame's
        /// indexer.
        /// </summary>
        private Control Panel(TacContainerType type)
        {
            return _taf.Frame[type];
        }

        /// <summary>
        /// Single() throws unless the frame holds exactly one CloseButton among its direct
        /// children.
        /// </summary>
        private CloseButton CloseButton
        {
            get { return _taf.Frame.Controls.OfType<CloseButton>().Single(); }
        }

        private void Count(object sender, TafReflectionMessage message)
        {
            _received++;
        }

        [Theory]
        [InlineData("", "No platform specified")]
        [InlineData("TpsConfiguration.xml SxTPU9.9", "Unexpected Platform 'SxTPU9.9'")]
        public async Task MainStartsWithTheConfigurationAndPlatformOfItsArguments(string arguments, string platformTrace)
        {
            // Runs TafApp.exe under mono with only the given arguments; an empty string passes
            // none, which should give the "No platform specified" trace.
            ProcessStartInfo start = new ProcessStartInfo("mono", "TafApp.exe " + arguments);
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            using (Process taf = Process.Start(start))
            {
                // Collects standard error up to the "Ready with start-up" line; if the stream ends
                // before that line, the result is null.
                Task<string> trace = Task.Run(delegate
                {
                    string text = string.Empty, line;
                    while ((line = taf.StandardError.ReadLine()) != null && !line.Contains("Ready with start-up"))
                    {
                        text += line + "\n";
                    }
                    return line == null ? null : text;
                });
                // WhenAny returns whichever task ends first, so ready is true only when the trace
                // finished within 30 s.
                bool ready = await Task.WhenAny(trace, Task.Delay(30000)) == trace;
                // The process is killed in either case, because it would go on running after the
                // ready line.
                taf.Kill();
                string output = ready ? await trace : null;
                Assert.True(output != null, "TafApp.exe did not start");
                Assert.Contains(platformTrace, output);
                // "xception" matches both "Exception" and "exception" anywhere in the trace before
                // the ready line.
                Assert.DoesNotContain("xception", output);
            }
        }

        [Fact]
        public void StartCreatesTheAppRootAndSystemItemsThenShowsTheBackground()
        {
            _taf.Ui(delegate
            {
                TafPanel clientView = _taf.Frame[TacContainerType.CONTAINER_CLIENT_VIEW];
                Assert.IsType<TpsViewRapid>(clientView.Controls[0]);
                Assert.IsType<TpsStartPanelMenu>(Panel(TacContainerType.CONTAINER_STARTPANEL).Controls[0]);
                Assert.Equal("Program Editor", Panel(TacContainerType.TaskBar).Controls[0].Text);
                // Below 45 rows at the top, the client view is 640 wide and 390 high, ending at
                // row 435 of the 480-row frame.
                Assert.Equal(new Rectangle(0, 45, 640, 390), clientView.Bounds);
                Assert.Equal(new Size(640, 390), clientView.Image.Size);
                Assert.Equal(new Size(640, 480), _taf.Frame.ClientSize);
            });
        }

        [Fact]
        public void CloseButtonFollowsTheActiveViewAndTheReflector()
        {
            _taf.Ui(delegate
            {
                // Activates the frame first so that the active item read next is the root view.
                _taf.Frame.PerformActivate();
                Control root = (Control)_taf.Frame.RuntimeEnvironment.RuntimeEngine.TafMaster.GetActiveItem();
                ITafTPViewSite site = _taf.Site;
                Assert.False(CloseButton.Enabled);
                site.UpdateCloseButton(root, true);
                Assert.True(CloseButton.Enabled);
                site.UpdateCloseButton(root, false);
                Assert.False(CloseButton.Enabled);

                TafReflector.HideCloseButton.Raise(this, EventArgs.Empty);
                Assert.False(CloseButton.Visible);
                TafReflector.ShowCloseButton.Raise(this, EventArgs.Empty);
                Assert.True(CloseButton.Visible);

                int clicks = 0;
                // The handler throws on every click; clicks can only reach 2 if the exception does
                // not escape OnClick and the second press still works.
                EventHandler fails = delegate { clicks++; throw new InvalidOperationException(); };
                CloseButton.Click += fails;
                for (int press = 0; press < 2; press++)
                {
                    // A mouse-down comes before each click, as the window would send for a real
                    // press.
                    TafFixture.Raise(CloseButton, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                    TafFixture.Raise(CloseButton, "OnClick", EventArgs.Empty);
                }
                CloseButton.Click -= fails;
                Assert.Equal(2, clicks);
            });
        }

        [Fact]
        public void EnableStatesDisableAndRestoreTheFrame()
        {
            ITafUIEnableStates site = _taf.Site;
            _taf.Ui(delegate
            {
                _taf.Frame.PerformActivate();
                ((ITafTPViewSite)_taf.Site).UpdateCloseButton((Control)_taf.Frame.RuntimeEnvironment.RuntimeEngine.TafMaster.GetActiveItem(), true);
                // Disabled greys the task bar but leaves the close button enabled, because it was
                // enabled just before.
                site.SetEnabledStates(_taf.Frame, EnableStates.Disabled);
                Assert.False(Panel(TacContainerType.TaskBar).Enabled);
                Assert.True(CloseButton.Enabled);
                site.SetEnabledStates(_taf.Frame, EnableStates.Restore);
                Assert.True(Panel(TacContainerType.TaskBar).Enabled);

                // Enable(false) on the frame greys the close button as well, unlike the Disabled
                // state.
                _taf.Frame.Enable(false);
                Assert.False(Panel(TacContainerType.CONTAINER_STARTPANEL).Enabled);
                Assert.False(CloseButton.Enabled);
                _taf.Frame.Enable(true);
                Assert.True(Panel(TacContainerType.CONTAINER_STARTPANEL).Enabled);
                Assert.True(CloseButton.Enabled);
                ((ITafTPViewSite)_taf.Site).UpdateCloseButton((Control)_taf.Frame.RuntimeEnvironment.RuntimeEngine.TafMaster.GetActiveItem(), false);
            });
        }

        [Fact]
        public void BackgroundWarmStartAndStartUpReadyImages()
        {
            // A 320x200 PNG in the temp folder, so the check at the end can tell the new image by
            // its size.
            string file = Path.Combine(Path.GetTempPath(), "TafBackground.png");
            using (Bitmap bitmap = new Bitmap(320, 200))
            {
                bitmap.Save(file, ImageFormat.Png);
            }
            _taf.Ui(delegate
            {
                TafPanel clientView = _taf.Frame[TacContainerType.CONTAINER_CLIENT_VIEW];
                // After RESTART the background covers the whole 640x480 frame from row 0;
                // STARTUPREADY puts it back at 640x390 from row 45.
                TafReflector.SendTafReflectorMessage(new TafReflectionMessage("RESTART", string.Empty));
                Assert.Equal(new Size(640, 480), clientView.Image.Size);
                Assert.Equal(0, clientView.Top);
                TafReflector.SendTafReflectorMessage(new TafReflectionMessage("STARTUPREADY", string.Empty));
                Assert.Equal(new Size(640, 390), clientView.Image.Size);
                Assert.Equal(45, clientView.Top);

                ((ITafMisc)_taf.Site).SetNewBackgroundImage(file);
                Assert.Equal(new Size(320, 200), clientView.Image.Size);
                ((ITafMisc)_taf.Site).SetNewBackgroundImage(string.Empty);
                Assert.Equal(new Size(640, 390), clientView.Image.Size);
            });
        }

        [Fact]
        public void ReflectorMessagesReachTheirSubscribersAndGreyTheTaskBar()
        {
            // Runs on the test thread: only the first message is counted, even though the
            // unsubscribe passes a null sender and a new delegate for the same method.
            TafReflector.SubscribeCategory(this, Count, new[] { "TEST" });
            TafReflector.SendTafReflectorMessage(new TafReflectionMessage("TEST", "one"));
            TafReflector.UnsubscribeCategory(null, new TafReflectorEventHandler(Count), new[] { "TEST" });
            TafReflector.SendTafReflectorMessage(new TafReflectionMessage("TEST", "two"));
            Assert.Equal(1, _received);

            _taf.Ui(delegate
            {
                TaskBarButton button = (TaskBarButton)Panel(TacContainerType.TaskBar).Controls[0];
                // A Notify value of "True" greys the first task-bar button and "False" makes it
                // active again.
                TafReflector.SendTafReflectorMessage(new TafReflectionMessage("TafFormBase.Notify", "True"));
                Assert.False(button.Active);
                TafReflector.SendTafReflectorMessage(new TafReflectionMessage("TafFormBase.Notify", "False"));
                Assert.True(button.Active);

                // CloseAnyTafForms disposes a plain form shown on the UI thread but leaves the
                // main frame open.
                Form popup = new Form();
                popup.Show();
                TafReflector.CloseAnyTafForms();
                Assert.True(popup.IsDisposed);
                Assert.False(_taf.Frame.IsDisposed);
            });
        }

        [Fact]
        public void StartPanelAndControlPanelEntriesComeFromTheConfiguration()
        {
            TacStartPanelInfos start;
            TacControlPanelInfos control;
            // Both lists come from TpsConfiguration.xml: two start-panel entries in order, one
            // control-panel entry, and only the second start entry makes a new instance each time.
            Assert.True(((ITafTPAppControlInfoSite)_taf.Site).GetStartPanelTypes(out start));
            Assert.True(((ITafTPAppControlInfoSite)_taf.Site).GetControlPanelTypes(out control));
            Assert.Equal(new[] { "Program Editor", "Program Window" }, start.Select(info => info.TaskBarText));
            Assert.Equal("Program Settings", control.Single().TaskBarText);
            Assert.True(start[1].CreateNewInstance);
        }

        [Fact]
        public void OptionSearchPathsFindTacAssembliesInOtherFolders()
        {
            // Copies the view assembly under a new name into a folder that TAF does not search by
            // default.
            string folder = Path.Combine(Path.GetTempPath(), "TafOptions");
            Directory.CreateDirectory(folder);
            File.Copy("TpsViewRapid.dll", Path.Combine(folder, "OptionView.dll"), true);
            ITpsViewLaunchServices views = _taf.Site;
            _taf.Ui(delegate
            {
                object cookie;
                // Fails until the folder is added to the option search paths; after that the same
                // call finds OptionView.dll.
                Assert.False(views.LaunchView("OptionView.dll", typeof(TpsViewRapid).FullName, null, true, out cookie));
                ((ITafVCSite)_taf.Site).SetOptionSearchPaths(new ArrayList { folder });
                Assert.True(views.LaunchView("OptionView.dll", typeof(TpsViewRapid).FullName, null, true, out cookie));
                // Closes the launched view so that the root view is active again for later tests.
                views.CloseView(cookie);
            });
        }

        [Fact]
        public void SuspendedLaunchesFailAndTheActiveAppIsTold()
        {
            ITafSite site = _taf.Site;
            _taf.Ui(delegate
            {
                // While the flag is set, launching returns false; the flag is cleared before the
                // launch that must succeed.
                site.SuspendTPAppControlLaunch = true;
                TacLaunchInfo info = ViewTests.TestInfo(TacContainerType.Normal);
                TacContainerContext context;
                Assert.False(site.LaunchTPAppControl(ref info, out context));
                site.SuspendTPAppControlLaunch = false;

                // With the root view active, the call is true even for "Other"; once the test TAC
                // is active, only its own type name gives true.
                Assert.True(site.IsCurrentApp_A_TestApp("Other"));
                Assert.True(site.LaunchTPAppControl(ref info, out context));
                Assert.True(site.IsCurrentApp_A_TestApp(typeof(TestTac).FullName));
                Assert.False(site.IsCurrentApp_A_TestApp("Other"));
                site.CloseTPAppControl(ref context);
            });
        }

        [Fact]
        public void SystemItemsRestartAfterTheOtherItemsClose()
        {
            // Launches a test TAC so that there is a non-system item for CloseItemsEx to close.
            ViewTests.Launch(_taf, ViewTests.TestInfo(TacContainerType.Normal));
            ITafSite site = _taf.Site;
            _taf.Ui(delegate
            {
                // Afterwards one task-bar button is left, the start panel is empty, and the root
                // view is active again.
                site.CloseItemsEx();
                Assert.Single(Panel(TacContainerType.TaskBar).Controls);
                Assert.Empty(Panel(TacContainerType.CONTAINER_STARTPANEL).Controls);
                Assert.IsType<TpsViewRapid>(_taf.Frame.RuntimeEnvironment.RuntimeEngine.TafMaster.GetActiveItem());
                // Restarts the system items, which brings the start-panel menu back for later
                // tests.
                site.StartSysItems();
                Assert.IsType<TpsStartPanelMenu>(Panel(TacContainerType.CONTAINER_STARTPANEL).Controls[0]);
            });
        }

        [Fact]
        public void ShutDownMessageClosesEveryItemAndEndsTheProgram()
        {
            // The frame is held here because _taf.Frame points at the new frame once Start runs
            // again.
            MainFrame frame = _taf.Frame;
            Control root = _taf.Ui(() => (Control)frame.RuntimeEnvironment.RuntimeEngine.TafMaster.GetActiveItem());
            // Sent on the UI thread; the wait after it must run outside Ui, because Invoke cannot
            // return once the frame is gone.
            _taf.Ui(delegate { TafReflector.SendTafReflectorMessage(new TafReflectionMessage("TAF", "ShutDownTafNow!!!")); });
            // True only if the UI thread ends within 10 s, which means Application.Run returned.
            Assert.True(_taf.WaitForExit());
            Assert.True(frame.IsDisposed);
            Assert.True(root.IsDisposed);
            // Starts a new TAF so that the tests that run after this one have a frame to use.
            _taf.Start();
        }

        [Fact]
        public void TafAppStaticsNameTheActiveControlAndServeTheResources()
        {
            _taf.Ui(delegate
            {
                // The static ActiveControl gives the full type name of the active item, here the
                // root view.
                Assert.Equal(typeof(TpsViewRapid).FullName, DRAVEVIO.Robotics.WinCore.TPAppFwk.TafApp.ActiveControl);
                Assert.Equal("Unexpected error", DRAVEVIO.Robotics.WinCore.TPAppFwk.TafApp.ResourceManager.GetString("COMMON_TXT_UNEXPECTEDTITLE"));
                Assert.IsAssignableFrom<Image>(DRAVEVIO.Robotics.WinCore.TPAppFwk.TafApp.ResourceManager.GetObject("TpsCloseButton.png"));
                DRAVEVIO.Robotics.WinCore.TPAppFwk.TafApp.Synchronize();
            });
        }

        [Fact]
        public void DeviceVersionIsThePlatformPlusOneAndRefusesOtherValues()
        {
            TafVC vc = _taf.Vc;
            DevicePlatform platform = DclBase.Platform;
            // Setting 3 changes the global DclBase.Platform to TPUSx3_0 and reads back as 3.
            vc.DeviceVersion = 3;
            Assert.Equal(DevicePlatform.TPUSx3_0, DclBase.Platform);
            Assert.Equal(3, vc.DeviceVersion);
            // After 2 is accepted, 1 and 4 are ignored, so the value read back stays at 2.
            vc.DeviceVersion = 2;
            vc.DeviceVersion = 1;
            vc.DeviceVersion = 4;
            Assert.Equal(2, vc.DeviceVersion);
            // Puts back the global platform for the other tests.
            DclBase.Platform = platform;
        }

        [Fact]
        public void PerformActivateClosesPopUpsAndFrameKeepsPendingObjects()
        {
            _taf.Ui(delegate
            {
                Form popup = new Form();
                popup.Show();
                // Activating the frame disposes a form that is open on the UI thread.
                _taf.Frame.PerformActivate();
                Assert.True(popup.IsDisposed);

                IPendingEventHandlerObjects pending = _taf.Frame;
                object pendingObject = new object();
                pending.AddPendingObject(pendingObject);
                // The list is read through reflection because the interface only adds and removes;
                // the same list object shows both changes.
                ArrayList objects = (ArrayList)typeof(MainFrame).GetField("_pendingObjects", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_taf.Frame);
                Assert.Contains(pendingObject, objects.Cast<object>());
                pending.RemovePendingObject(pendingObject);
                Assert.DoesNotContain(pendingObject, objects.Cast<object>());
            });
        }

        [Fact]
        public void GenerateExceptionPassesInternalErrorsOnAndWrapsOthers()
        {
            // An InternalException is rethrown as the same object and is not wrapped.
            InternalException internalError = new InternalException(InternalException.ProblemReason.TafMasterEventHandlerNull, "no master");
            Assert.Same(internalError, Assert.Throws<InternalException>(() => ExceptionHelp.GenerateException(this, "Test", internalError)));
            // Any other exception comes back as a GeneralException that keeps it as
            // InnerException.
            GeneralException wrapped = Assert.Throws<GeneralException>(() => ExceptionHelp.GenerateException(this, "Test", new IOException("disk")));
            Assert.IsType<IOException>(wrapped.InnerException);
        }
    }
}
