using System.Collections;
using System.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;

namespace DRAVEVIO.Robotics.Taf.Base
{
    /// <summary>
    /// The panels of the main frame, as the runtime places TACs in them.
    /// </summary>
    public interface ITafInternalSite
    {
        /// <summary>
        /// Adds a control to its container: 1 when added, 0 when an open one was activated, -1 on failure.
        /// </summary>
        int AddControl(TacContext context, Control ctrl, bool createNewInstance);

        /// <summary>
        /// Removes a control from its container.
        /// </summary>
        void RemoveControl(TacContext context, Control ctrl);

        /// <summary>
        /// Closes all controls.
        /// </summary>
        void CloseAll();

        /// <summary>
        /// Gets the number of task-bar buttons.
        /// </summary>
        int ButtonsCount { get; }

        /// <summary>
        /// Gets the task-bar button of a control, or null.
        /// </summary>
        Control GetTaskBarButton(Control ctrlParent);
    }

    /// <summary>
    /// Launches and closes TACs.
    /// </summary>
    public interface ITafSite
    {
        /// <summary>
        /// Gets the configured launch info of a TAC, or null.
        /// </summary>
        TacLaunchInfo GetTacLaunchInfo(string assemblyName, string controlType);

        /// <summary>
        /// Launches a TAC.
        /// </summary>
        bool LaunchTPAppControl(ref TacLaunchInfo launchInfo, out TacContainerContext containerContext);

        /// <summary>
        /// Closes a TAC.
        /// </summary>
        void CloseTPAppControl(ref TacContainerContext containerContext);

        /// <summary>
        /// Gets/sets whether launching is suspended.
        /// </summary>
        bool SuspendTPAppControlLaunch { get; set; }

        /// <summary>
        /// Gets the context of an item; false when it is no item.
        /// </summary>
        bool GetContainerContext(object item, out TacContainerContext containerContext);

        /// <summary>
        /// Closes all items but the app root.
        /// </summary>
        void CloseItemsEx();

        /// <summary>
        /// Starts the system items.
        /// </summary>
        void StartSysItems();

        /// <summary>
        /// Gets whether the active application is a test application.
        /// </summary>
        bool IsCurrentApp_A_TestApp(string application);
    }

    /// <summary>
    /// The configured entries of the control panel and the start panel.
    /// </summary>
    public interface ITafTPAppControlInfoSite
    {
        /// <summary>
        /// Gets the control-panel entries.
        /// </summary>
        bool GetControlPanelTypes(out TacControlPanelInfos infos);

        /// <summary>
        /// Gets the start-panel entries.
        /// </summary>
        bool GetStartPanelTypes(out TacStartPanelInfos infos);
    }

    /// <summary>
    /// The services of a view.
    /// </summary>
    public interface ITafTPViewSite
    {
        /// <summary>
        /// Closes the active view.
        /// </summary>
        bool GoBack();

        /// <summary>
        /// Shows a child view over its parent.
        /// </summary>
        bool AddChildControl(ref TacContainerContext parentContainerContext, Control childControl);

        /// <summary>
        /// Closes a child view.
        /// </summary>
        bool CloseChildControl(ref TacContainerContext parentContainerContext, Control childControl);

        /// <summary>
        /// Shows a child control in the system panel.
        /// </summary>
        bool AddSystemChildControl(ref TacContainerContext parentContainerContext, Control systemChildControl);

        /// <summary>
        /// Closes a child control of the system panel.
        /// </summary>
        bool CloseSystemChildControl(ref TacContainerContext parentContainerContext, Control systemChildControl);

        /// <summary>
        /// Gets the text of a view's task-bar button.
        /// </summary>
        string GetTaskBarButtonText(ref TacContainerContext parentContainerContext);

        /// <summary>
        /// Sets the text of a view's task-bar button.
        /// </summary>
        bool SetTaskBarButtonText(ref TacContainerContext parentContainerContext, string text);

        /// <summary>
        /// Sets whether the close button may close a view.
        /// </summary>
        void UpdateCloseButton(Control item, bool value);
    }

    /// <summary>
    /// The system dialogs.
    /// </summary>
    public interface ITafTPDialogSite
    {
        /// <summary>
        /// Gets whether a system dialog is open.
        /// </summary>
        bool SystemDialogOpen { get; }

        /// <summary>
        /// Opens a system dialog.
        /// </summary>
        bool OpenDialog(ref TacContainerContext parentContainerContext, Control dialogControl, out TacDialogStatus status);

        /// <summary>
        /// Closes a system dialog and hands back its result.
        /// </summary>
        bool CloseDialog(ref TacContainerContext parentContainerContext, Control dialogControl, out object dialogResultObject);
    }

    /// <summary>
    /// The services for a virtual controller.
    /// </summary>
    public interface ITafVCSite
    {
        /// <summary>
        /// Adds folders in which TAC assemblies are looked for.
        /// </summary>
        void SetOptionSearchPaths(ArrayList arrList);
    }

    /// <summary>
    /// Other services.
    /// </summary>
    public interface ITafMisc
    {
        /// <summary>
        /// Shows an image file as the background.
        /// </summary>
        void SetNewBackgroundImage(string imgFile);
    }

    /// <summary>
    /// Enables and disables the main frame.
    /// </summary>
    public interface ITafUIEnableStates
    {
        /// <summary>
        /// Sets the enabled state of the main frame's controls.
        /// </summary>
        void SetEnabledStates(Control caller, EnableStates eState);
    }
}

namespace DRAVEVIO.Robotics.Tps.Taf
{
    /// <summary>
    /// The standard views of the teach pendant.
    /// </summary>
    public enum FpStandardView
    {
        /// <summary>
        /// The members take the implicit values 0 to 4 in the order listed, so BackupRestore is 0
        /// and Auth is 4. Any stored or exchanged value of this enum depends on that order. New
        /// members belong at the end so existing numbers keep their meaning.
        /// </summary>
        BackupRestore,
        Jogging,
        RapidData,
        Rapid,
        Auth
    }

    /// <summary>
    /// Launches and closes views.
    /// </summary>
    public interface ITpsViewLaunchServices
    {
        /// <summary>
        /// Closes the view of a cookie.
        /// </summary>
        void CloseView(object cookie);

        /// <summary>
        /// Launches a view by its assembly and type.
        /// </summary>
        bool LaunchView(string assemblyName, string controlType, object initData, bool createNewInstance, out object cookie);

        /// <summary>
        /// Launches a standard view.
        /// </summary>
        bool LaunchView(FpStandardView view, object initData, bool createNewInstance, out object cookie);
    }
}

namespace DRAVEVIO.Robotics.Tps.Production
{
    /// <summary>
    /// The production screen and the applications that run in it.
    /// </summary>
    public interface IProdScrLaunchServices
    {
        /// <summary>
        /// Registers the production screen.
        /// </summary>
        void RegisterProdScr(object prodScreen);

        /// <summary>
        /// Activates an application of the production screen.
        /// </summary>
        bool ActivateApplication(string assembly, string type);

        /// <summary>
        /// Registers an application of the production screen.
        /// </summary>
        bool RegisterApp(object ctrl, string assembly, string type, out object cookie);

        /// <summary>
        /// Unregisters an application.
        /// </summary>
        bool UnregisterApp(object cookie);

        /// <summary>
        /// Gets whether an application is registered.
        /// </summary>
        bool IsAppRunning(string assembly, string type);
    }

    /// <summary>
    /// Draws the operator's attention to the production screen.
    /// </summary>
    public interface IProdScrAttentionServices
    {
        /// <summary>
        /// Gets whether an application is the active one.
        /// </summary>
        bool IsActiveApplication(object application);

        /// <summary>
        /// Starts the blinking of the production screen's task-bar button.
        /// </summary>
        bool ActivateBlink();

        /// <summary>
        /// Stops the blinking.
        /// </summary>
        bool DeactivateBlink();

        /// <summary>
        /// Makes the production screen the active view.
        /// </summary>
        bool ActivateProdScr();

        /// <summary>
        /// Gives way to the view that was active before the production screen.
        /// </summary>
        bool DeactivateProdScr();
    }
}
