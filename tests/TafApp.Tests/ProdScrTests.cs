/*
 * Tests the production-screen services of the site through ProdScrTac, a test TAC that registers
 * itself as the production screen when TAF installs it. LaunchProdScr launches that TAC with a
 * flash button and returns the control that is then active. The first test registers a hidden
 * child control as an application of the screen, then checks running, activation and
 * unregistering; the second moves activity between the screen and the root view and watches the
 * flash button blink. Both tests close what they launched so the shared frame is left with its
 * root view.
 */
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Production;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Controls;
using Xunit;

namespace TafApp.Tests
{
    /// <summary>
    /// A production screen TAC of the tests: it registers itself when it is installed.
    /// </summary>
    public class ProdScrTac : TestTac, ITafTPAppControl
    {
        /// <summary>
        /// Listing ITafTPAppControl again on this class maps the interface's Install to this
        /// method, not TestTac's, so TafSite stays null for this TAC.
        /// </summary>
        public new void Install(object site, object initData)
        {
            ((IProdScrLaunchServices)site).RegisterProdScr(this);
        }
    }

    /// <summary>
    /// The production screen services, with the production screen TAC of the tests that has a flash button.
    /// </summary>
    [Collection("TAF")]
    public class ProdScrTests
    {
        /// <summary>
        /// The frame under test is shared with every class in the "TAF" collection.
        /// </summary>
        private readonly TafFixture _taf;

        public ProdScrTests(TafFixture taf)
        {
            _taf = taf;
        }

        /// <summary>
        /// Sets a flash button on the launch info, and reads the active item on the UI thread right
        /// after the launch, when it is the new screen.
        /// </summary>
        private TacContainerContext LaunchProdScr(out Control screen)
        {
            TacLaunchInfo info = ViewTests.TestInfo(TacContainerType.Normal);
            info.ControlType = typeof(ProdScrTac).FullName;
            info.IsFlashButton = true;
            TacContainerContext context = ViewTests.Launch(_taf, info);
            screen = _taf.Ui(() => (Control)_taf.Frame.RuntimeEnvironment.RuntimeEngine.TafMaster.GetActiveItem());
            return context;
        }

        [Fact]
        public void LaunchServicesRegisterAndActivateTheScreensApplications()
        {
            IProdScrLaunchServices services = _taf.Site;
            object cookie;
            Control screen;
            // Registering fails while no production screen is running.
            Assert.False(services.RegisterApp(new Control(), "App.dll", "App.View", out cookie));
            TacContainerContext context = LaunchProdScr(out screen);
            _taf.Ui(delegate
            {
                // The application is a hidden child of the screen, so that activating it later can
                // be seen through Visible.
                Control app = new Control();
                screen.Controls.Add(app);
                app.Hide();
                Assert.True(services.RegisterApp(app, "App.dll", "App.View", out cookie));
                Assert.True(services.IsAppRunning("App.dll", "App.View"));
                // An app counts as running only by both assembly and type name.
                Assert.False(services.IsAppRunning("App.dll", "Other.View"));

                ((ITafSite)_taf.Site).CloseItemsEx();
                Assert.False(services.IsAppRunning("App.dll", "App.View"));
            });
            context = LaunchProdScr(out screen);
            _taf.Ui(delegate
            {
                Control app = new Control();
                screen.Controls.Add(app);
                app.Hide();
                services.RegisterApp(app, "App.dll", "App.View", out cookie);
                // Another TAC is launched on top so that ActivateApplication has to bring the
                // screen back.
                TacLaunchInfo other = ViewTests.TestInfo(TacContainerType.Normal);
                TacContainerContext otherContext;
                ((ITafSite)_taf.Site).LaunchTPAppControl(ref other, out otherContext);

                Assert.True(services.ActivateApplication("App.dll", "App.View"));
                Assert.Same(screen, _taf.Frame.RuntimeEnvironment.RuntimeEngine.TafMaster.GetActiveItem());
                Assert.True(app.Visible);
                // A cookie can be unregistered once; the second try and a later activation both
                // fail.
                Assert.True(services.UnregisterApp(cookie));
                Assert.False(services.UnregisterApp(cookie));
                Assert.False(services.ActivateApplication("App.dll", "App.View"));
                ((ITafSite)_taf.Site).CloseItemsEx();
                ((ITafSite)_taf.Site).StartSysItems();
            });
        }

        [Fact]
        public void AttentionServicesBlinkAndActivateTheScreen()
        {
            IProdScrAttentionServices attention = _taf.Site;
            // Both calls fail while no production screen is registered.
            Assert.False(attention.ActivateBlink());
            Assert.False(attention.ActivateProdScr());
            object root = _taf.Ui(() => _taf.Frame.RuntimeEnvironment.RuntimeEngine.TafMaster.GetActiveItem());
            Control screen;
            TacContainerContext context = LaunchProdScr(out screen);
            TaskBarFlashButton button = _taf.Ui(delegate
            {
                Assert.True(attention.IsActiveApplication(screen));
                Assert.True(attention.ActivateProdScr());
                // Pressing the root view's task-bar button makes the root view active, taking
                // activity from the screen.
                Control rootButton = ((ITafInternalSite)_taf.Frame.RuntimeEnvironment).GetTaskBarButton((Control)root);
                TafFixture.Raise(rootButton, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Assert.False(attention.IsActiveApplication(screen));
                Assert.True(attention.ActivateProdScr());
                Assert.True(attention.IsActiveApplication(screen));
                // Deactivating the screen leaves the root view active.
                Assert.True(attention.DeactivateProdScr());
                Assert.True(attention.IsActiveApplication(root));
                Assert.True(attention.ActivateBlink());
                return (TaskBarFlashButton)((ITafInternalSite)_taf.Frame.RuntimeEnvironment).GetTaskBarButton(screen);
            });
            FieldInfo blinkStarted = typeof(TaskBarFlashButton).GetField("_blinkStarted", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo blink = typeof(TaskBarFlashButton).GetField("_blink", BindingFlags.Instance | BindingFlags.NonPublic);
            bool seenOn = false, seenOff = false;
            // Samples the private _blink flag every 100 ms for about 1.5 s; the test passes only
            // if both states were seen.
            for (int i = 0; i < 15; i++)
            {
                Thread.Sleep(100);
                bool on = _taf.Ui(() => (bool)blink.GetValue(button));
                seenOn |= on;
                seenOff |= !on;
            }
            Assert.True(seenOn && seenOff);
            // Stopping the blink returns true and clears _blinkStarted.
            Assert.True(_taf.Ui(() => attention.DeactivateBlink()));
            Assert.False((bool)blinkStarted.GetValue(button));
            ViewTests.Close(_taf, context);
        }
    }
}
