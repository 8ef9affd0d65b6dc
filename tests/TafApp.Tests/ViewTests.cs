/*
 * Exercises the view and panel handling of a shared TAF frame from xUnit, driving the real launch,
 * close, dialog and task-bar paths through the site interfaces. Every test shares one TafFixture
 * through the "TAF" collection, so each test starts from the frame's root view and closes or backs
 * out of what it opened; the button counts assume exactly one task-bar button (the root's) at the
 * start. Work that touches controls runs inside taf.Ui, while Launch and Close wrap the site calls
 * for the common path. FailingTac gives the one launch that must fail after it has already
 * registered itself.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Production;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.WinCore.TPAppFwk;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Controls;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using Xunit;

namespace TafApp.Tests
{
    /// <summary>
    /// A production screen TAC of the tests whose installation fails once it has registered itself.
    /// </summary>
    public class FailingTac : TestTac, ITafTPAppControl
    {
        /// <summary>
        /// Holds the most recently installed instance, so a test can inspect the object after
        /// LaunchTPAppControl has returned false; it is static and never reset.
        /// </summary>
        internal static FailingTac Last;

        /// <summary>
        /// Listing ITafTPAppControl again lets this hiding Install stand as the interface's
        /// implementation; the failing-install test depends on the framework reaching it.
        /// </summary>
        public new void Install(object site, object initData)
        {
            // Set before anything can throw, so the instance is recorded even though installation
            // never completes.
            Last = this;
            ((IProdScrLaunchServices)site).RegisterProdScr(this);
            // Thrown only after registration, so the framework has to undo a registration that
            // already happened.
            throw new InvalidOperationException("Install failed");
        }
    }

    /// <summary>
    /// Opening, switching and closing views, their children, dialogs and task-bar buttons.
    /// </summary>
    [Collection("TAF")]
    public class ViewTests
    {
        private readonly TafFixture _taf;

        public ViewTests(TafFixture taf)
        {
            _taf = taf;
        }

        /// <summary>
        /// The runtime environment seen through its internal interface, which exposes the task-bar
        /// button count and the button of a given control.
        /// </summary>
        private ITafInternalSite Panels
        {
            get { return _taf.Frame.RuntimeEnvironment; }
        }

        /// <summary>
        /// Whatever TafMaster reports as active; before a test opens anything this is the root
        /// view.
        /// </summary>
        private object Active
        {
            get { return _taf.Frame.RuntimeEnvironment.RuntimeEngine.TafMaster.GetActiveItem(); }
        }

        /// <summary>
        /// Builds launch info for TestTac in this test assembly; CreateNewInstance is true, so each
        /// launch makes a fresh instance, and "Test" is the text read back by
        /// TaskBarButtonTextCanBeReadAndChanged.
        /// </summary>
        internal static TacLaunchInfo TestInfo(TacContainerType container)
        {
            TacLaunchInfo info = new TacLaunchInfo();
            info.AssemblyName = "TafApp.Tests.dll";
            info.ControlType = typeof(TestTac).FullName;
            info.ContainerType = container;
            info.CreateNewInstance = true;
            info.TaskBarText = "Test";
            return info;
        }

        /// <summary>
        /// Launches on the UI thread, fails the test if the site refuses, and returns the context a
        /// later Close needs.
        /// </summary>
        internal static TacContainerContext Launch(TafFixture taf, TacLaunchInfo info)
        {
            return taf.Ui(delegate
            {
                TacContainerContext context;
                Assert.True(((ITafSite)taf.Site).LaunchTPAppControl(ref info, out context));
                return context;
            });
        }

        internal static void Close(TafFixture taf, TacContainerContext context)
        {
            taf.Ui(delegate { ((ITafSite)taf.Site).CloseTPAppControl(ref context); });
        }

        /// <summary>
        /// Root plus the rapid view gives two buttons; relaunching the root's own type without a
        /// new instance must bring the root back instead of adding a third.
        /// </summary>
        [Fact]
        public void LaunchViewOpensANewInstanceAndBringsASingleInstanceBack()
        {
            ITpsViewLaunchServices views = _taf.Site;
            _taf.Ui(delegate
            {
                object root = Active, rootCookie, cookie;
                Assert.True(views.LaunchView(FpStandardView.Rapid, null, true, out cookie));
                Control view = (Control)Active;
                Assert.IsType<TpsViewRapid>(view);
                Assert.NotSame(root, view);
                Assert.Equal(2, Panels.ButtonsCount);
                Assert.Equal("Program Editor", Panels.GetTaskBarButton(view).Text);
                // Launching a view hides the one it replaces instead of disposing it.
                Assert.False(((Control)root).Visible);

                // Passing false for a new instance makes the site reuse the existing root, so
                // Active becomes the root and the count stays at two.
                Assert.True(views.LaunchView("TpsViewRapid.dll", typeof(TpsViewRapid).FullName, null, false, out rootCookie));
                Assert.Same(root, Active);
                Assert.Equal(2, Panels.ButtonsCount);

                // Closing by cookie removes the view's button (two to one) and disposes the
                // control.
                views.CloseView(cookie);
                Assert.Equal(1, Panels.ButtonsCount);
                Assert.True(view.IsDisposed);
            });
        }

        [Fact]
        public void StartPanelMenuOpensThePickedEntry()
        {
            _taf.Ui(delegate
            {
                // The test expects the entry at index 1 of the start panel menu to open the
                // "Program Window" view in the client-view panel.
                Control menu = _taf.Frame[TacContainerType.CONTAINER_STARTPANEL].Controls.OfType<TpsStartPanelMenu>().Single();
                menu.ContextMenuStrip.Items[1].PerformClick();
                Control view = (Control)Active;
                Assert.Equal("Program Window", Panels.GetTaskBarButton(view).Text);
                Assert.Same(_taf.Frame[TacContainerType.CONTAINER_CLIENT_VIEW], view.Parent);
                // Going back closes the opened view so the shared frame returns to its root for
                // the next test.
                Assert.True(((ITafTPViewSite)_taf.Site).GoBack());
            });
        }

        [Fact]
        public void TaskBarButtonSwitchesViewsAndTellsTheReflector()
        {
            // Captured before the launch so the root's own task-bar button can be clicked later.
            object root = _taf.Ui(() => Active);
            TacContainerContext context = Launch(_taf, TestInfo(TacContainerType.Normal));
            TafReflectionMessage sent = null;
            TafReflectorEventHandler handler = delegate(object sender, TafReflectionMessage message) { sent = message; };
            // Subscribed after the launch, so the message checked below comes from the button
            // press rather than from opening the test view.
            TafReflector.SubscribeCategory(this, handler, new[] { "TASK BAR ITEM" });
            _taf.Ui(delegate
            {
                Control test = (Control)Active;
                Control button = Panels.GetTaskBarButton((Control)root);
                // Calls the button's OnMouseDown by name with a left click; the asserts after it
                // expect the switch and the reflector message to have happened by the time it
                // returns.
                TafFixture.Raise(button, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Assert.Same(root, Active);
                Assert.False(test.Visible);
                Assert.Equal("ACTIVATED", sent.Message);
                Assert.Same(button, sent.Data);
            });
            // Unsubscribed before the test TAC is closed, so closing it does not reach this
            // handler.
            TafReflector.UnsubscribeCategory(this, handler, new[] { "TASK BAR ITEM" });
            Close(_taf, context);
        }

        /// <summary>
        /// Both launched views are closed inside the test, one by GoBack and one by the close
        /// button, so no Close call follows.
        /// </summary>
        [Fact]
        public void ClosingTheActiveViewBringsThePreviousOneBack()
        {
            object root = _taf.Ui(() => Active);
            Launch(_taf, TestInfo(TacContainerType.Normal));
            Launch(_taf, TestInfo(TacContainerType.Normal));
            _taf.Ui(delegate
            {
                // The frame is activated before the close button is found and its Enabled state
                // checked.
                _taf.Frame.PerformActivate();
                CloseButton closeButton = _taf.Frame.Controls.OfType<CloseButton>().Single();
                Control second = (Control)Active;
                Assert.True(closeButton.Enabled);

                // GoBack disposes the newest view and shows the one launched before it.
                Assert.True(((ITafTPViewSite)_taf.Site).GoBack());
                Control first = (Control)Active;
                Assert.True(second.IsDisposed);
                Assert.True(first.Visible);

                // The mouse-down and the click are both raised on the close button; afterwards the
                // first view is disposed and the root shows again.
                TafFixture.Raise(closeButton, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                TafFixture.Raise(closeButton, "OnClick", EventArgs.Empty);
                Assert.True(first.IsDisposed);
                Assert.Same(root, Active);
                Assert.True(((Control)root).Visible);
                // At the root nothing is left to close, so the button is disabled and GoBack
                // returns false.
                Assert.False(closeButton.Enabled);
                Assert.False(((ITafTPViewSite)_taf.Site).GoBack());
            });
        }

        [Fact]
        public void CloseTPAppControlClosesByContext()
        {
            TacContainerContext context = Launch(_taf, TestInfo(TacContainerType.Normal));
            Control test = _taf.Ui(() => (Control)Active);
            TacContainerContext found;
            // The site maps the control back to the context it was launched with; after Close the
            // same lookup fails.
            Assert.True(((ITafSite)_taf.Site).GetContainerContext(test, out found));
            Assert.Equal(context.Descriptor, found.Descriptor);
            Close(_taf, context);
            Assert.True(test.IsDisposed);
            Assert.False(((ITafSite)_taf.Site).GetContainerContext(test, out found));
        }

        [Fact]
        public void ChildViewsAndSystemChildControlsShowOverTheirParent()
        {
            TacContainerContext context = Launch(_taf, TestInfo(TacContainerType.Normal));
            ITafTPViewSite site = _taf.Site;
            _taf.Ui(delegate
            {
                Control child = new Control();
                // A child control goes into the client-view panel without adding a task-bar
                // button, so the count stays at root plus test.
                Assert.True(site.AddChildControl(ref context, child));
                Assert.Same(_taf.Frame[TacContainerType.CONTAINER_CLIENT_VIEW], child.Parent);
                Assert.Equal(2, Panels.ButtonsCount);
                Assert.True(site.CloseChildControl(ref context, child));
                Assert.Null(child.Parent);
                // Closing a child that is already closed returns false.
                Assert.False(site.CloseChildControl(ref context, child));

                Control systemChild = new Control();
                systemChild.Size = new System.Drawing.Size(100, 50);
                Assert.True(site.AddSystemChildControl(ref context, systemChild));
                Control systemPanel = systemChild.Parent;
                Assert.True(systemPanel.Visible);
                // The position the test expects for the panel holding a 100 by 50 system child.
                Assert.Equal(new System.Drawing.Point(270, 215), systemPanel.Location);
                Assert.True(site.CloseSystemChildControl(ref context, systemChild));
                // Closing the system child hides its panel instead of removing it.
                Assert.False(systemPanel.Visible);
            });
            Close(_taf, context);
        }

        [Fact]
        public void SystemDialogIsModalAndHandsBackItsResult()
        {
            ITafTPDialogSite site = _taf.Site;
            _taf.Ui(delegate
            {
                // An empty context serves as the dialog's parent.
                TacContainerContext parent = new TacContainerContext();
                TestTac dialog = new TestTac();
                TacDialogStatus status;
                object result;
                Assert.True(site.OpenDialog(ref parent, dialog, out status));
                Assert.Equal(TacDialogStatus.OK, status);
                Assert.True(site.SystemDialogOpen);
                Assert.Equal(new System.Drawing.Point(220, 190), dialog.Parent.Location);
                Assert.True(dialog.Parent.Visible);
                // While the system dialog is open the task bar is disabled, and a second
                // OpenDialog is refused.
                Assert.False(_taf.Frame[TacContainerType.CONTAINER_TASKBAR].Enabled);
                Assert.False(site.OpenDialog(ref parent, new TestTac(), out status));

                // Closing hands back the dialog's result, which the test expects to be "done", and
                // enables the task bar again.
                Assert.True(site.CloseDialog(ref parent, dialog, out result));
                Assert.Equal("done", result);
                Assert.False(site.SystemDialogOpen);
                Assert.True(_taf.Frame[TacContainerType.CONTAINER_TASKBAR].Enabled);
            });
        }

        [Fact]
        public void ModalTacLaunchedTwiceAndClosedLeavesThePanelsEnabled()
        {
            TacLaunchInfo info = TestInfo(TacContainerType.Modal);
            // Without a new instance the second launch reuses the first one, so both contexts
            // carry the same descriptor and one Close covers both.
            info.CreateNewInstance = false;
            TacContainerContext first = Launch(_taf, info);
            TacContainerContext second = Launch(_taf, info);
            Close(_taf, first);
            _taf.Ui(delegate
            {
                Assert.Equal(first.Descriptor, second.Descriptor);
                // After that single close, neither the task bar nor the start panel may stay
                // disabled.
                Assert.True(_taf.Frame[TacContainerType.CONTAINER_TASKBAR].Enabled);
                Assert.True(_taf.Frame[TacContainerType.CONTAINER_STARTPANEL].Enabled);
            });
        }

        [Fact]
        public void TacWhoseInstallFailsIsDisposedAndNotFoundAgain()
        {
            TacLaunchInfo info = TestInfo(TacContainerType.Normal);
            info.ControlType = typeof(FailingTac).FullName;
            info.CreateNewInstance = false;
            _taf.Ui(delegate
            {
                TacContainerContext context;
                // The launch returns false because Install throws, and the instance that threw has
                // been disposed.
                Assert.False(((ITafSite)_taf.Site).LaunchTPAppControl(ref info, out context));
                FailingTac first = FailingTac.Last;
                Assert.True(first.IsDisposed);
                Assert.False(((ITafSite)_taf.Site).LaunchTPAppControl(ref info, out context));
                // A second launch creates another instance instead of reusing the disposed one,
                // and no task-bar button is left behind.
                Assert.NotSame(first, FailingTac.Last);
                Assert.Equal(1, Panels.ButtonsCount);
                object cookie;
                // RegisterApp with a fresh control is expected to return false here.
                Assert.False(((IProdScrLaunchServices)_taf.Site).RegisterApp(new Control(), "App.dll", "App.View", out cookie));
            });
        }

        [Fact]
        public void TaskBarButtonTextCanBeReadAndChanged()
        {
            TacContainerContext context = Launch(_taf, TestInfo(TacContainerType.Normal));
            ITafTPViewSite site = _taf.Site;
            _taf.Ui(delegate
            {
                Assert.Equal("Test", site.GetTaskBarButtonText(ref context));
                Assert.True(site.SetTaskBarButtonText(ref context, "Renamed"));
                Assert.Equal("Renamed", site.GetTaskBarButtonText(ref context));
                TacContainerContext none = new TacContainerContext();
                // An empty context belongs to no launched TAC, so setting its button text fails.
                Assert.False(site.SetTaskBarButtonText(ref none, "None"));
            });
            Close(_taf, context);
        }

        [Fact]
        public void ContainerAliasesPlaceTacsInTheirPanels()
        {
            // TaskBarItemCtrl puts the TAC into the quickset panel, sized to fill it; neither
            // launch adds a task-bar button or places a TestTac in the client view.
            TacContainerContext quickset = Launch(_taf, TestInfo(TacContainerType.TaskBarItemCtrl));
            TacContainerContext mouseUp = Launch(_taf, TestInfo(TacContainerType.MouseUp));
            _taf.Ui(delegate
            {
                Control panel = _taf.Frame[TacContainerType.CONTAINER_QUICKSET];
                Control test = panel.Controls.OfType<TestTac>().Single();
                Assert.Equal(panel.Size, test.Size);
                Assert.Equal(1, Panels.ButtonsCount);
                Assert.False(_taf.Frame[TacContainerType.CONTAINER_CLIENT_VIEW].Controls.OfType<TestTac>().Any());
            });
            Close(_taf, quickset);
            Close(_taf, mouseUp);
        }
    }
}
