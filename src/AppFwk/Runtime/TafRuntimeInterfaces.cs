using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Production;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk.Runtime
{
    /// <summary>
    /// The configuration and resources of the framework.
    /// </summary>
    public interface ITafComponentManager
    {
        /// <summary>
        /// Gets the images and texts of the framework.
        /// </summary>
        ResourceManager ResourceManager { get; }

        /// <summary>
        /// Gets the font of the task-bar buttons.
        /// </summary>
        Font TaskBarFont { get; }

        /// <summary>
        /// Gets the resource name of the start-up image.
        /// </summary>
        string StartupImagePath { get; }

        /// <summary>
        /// Gets the resource name of the warm-start image.
        /// </summary>
        string WarmStartImagePath { get; }

        /// <summary>
        /// Gets the resource name of the background image.
        /// </summary>
        string BackgroundImagePath { get; }

        /// <summary>
        /// Gets the configured control-panel entries.
        /// </summary>
        TacControlPanelInfos ControlPanelInfos { get; }

        /// <summary>
        /// Gets the configured start-panel entries.
        /// </summary>
        TacStartPanelInfos StartPanelInfos { get; }

        /// <summary>
        /// Gets the configured app root, or null.
        /// </summary>
        TacLaunchInfo AppRootInfo { get; }

        /// <summary>
        /// Gets the configured system items.
        /// </summary>
        TacLaunchInfo[] SystemItemInfos { get; }

        /// <summary>
        /// Gets a copy of the configured launch info of a TAC, or null.
        /// </summary>
        TacLaunchInfo GetTacLaunchInfo(string assemblyName, string controlType);

        /// <summary>
        /// Gets the path of a TAC assembly in the configuration folder or the option search paths.
        /// </summary>
        string FindAssembly(string assemblyName);
    }

    /// <summary>
    /// Creates, activates and closes the items of the runtime.
    /// </summary>
    public interface ITafMaster
    {
        /// <summary>
        /// Hands the master the site services, the panels and the configuration.
        /// </summary>
        void Initialize(ITafSite site, ITafInternalSite internalSite, ITafComponentManager componentManager);

        /// <summary>
        /// Creates the configured app root.
        /// </summary>
        bool CreateAppRootItem();

        /// <summary>
        /// Creates the configured system items.
        /// </summary>
        bool CreateSystemItems();

        /// <summary>
        /// Creates an item, or activates the open one.
        /// </summary>
        bool CreateItem(ref TacLaunchInfo launchInfo, out TacContainerContext containerContext);

        /// <summary>
        /// Closes an item.
        /// </summary>
        void CloseItem(ref TacContainerContext containerContext);

        /// <summary>
        /// Closes the active view; false when it cannot be closed.
        /// </summary>
        bool CloseActiveViewItem();

        /// <summary>
        /// Closes every item.
        /// </summary>
        void CloseAllItems();

        /// <summary>
        /// Closes every item but the app root.
        /// </summary>
        void CloseAllItemsEx();

        /// <summary>
        /// Gets the control of the active view, or null.
        /// </summary>
        object GetActiveItem();

        /// <summary>
        /// Makes the view of a control the active one.
        /// </summary>
        void ActivateItem(ref object item);

        /// <summary>
        /// Tells that the view of a control is no longer active.
        /// </summary>
        void DeactivateItem(ref object item);

        /// <summary>
        /// Gets the context of the item of a control.
        /// </summary>
        TacContainerContext GetContainerContextForItem(object item);

        /// <summary>
        /// Shows a child view over its parent.
        /// </summary>
        bool AddChildItem(ref TacContainerContext parentContainerContext, Control childControl);

        /// <summary>
        /// Closes a child view.
        /// </summary>
        bool CloseChildItem(ref TacContainerContext parentContainerContext, Control childControl);

        /// <summary>
        /// Shows a child control in the system panel.
        /// </summary>
        bool AddSystemChildItem(ref TacContainerContext parentContainerContext, Control systemChildControl);

        /// <summary>
        /// Closes a child control of the system panel.
        /// </summary>
        bool CloseSystemChildItem(ref TacContainerContext parentContainerContext, Control systemChildControl);

        /// <summary>
        /// Gets the text of an item's task-bar button.
        /// </summary>
        string GetTaskBarButtonText(ref TacContainerContext parentContainerContext);

        /// <summary>
        /// Sets the text of an item's task-bar button.
        /// </summary>
        bool SetTaskBarButtonText(ref TacContainerContext parentContainerContext, string text);

        /// <summary>
        /// Sets whether the close button may close an item.
        /// </summary>
        void UpdateCloseButton(Control item, bool value);

        /// <summary>
        /// Gets whether the active view may be closed.
        /// </summary>
        bool ShowCloseButton { get; }

        /// <summary>
        /// Opens a system dialog.
        /// </summary>
        bool AddSystemDialog(ref TacContainerContext parentContainerContext, Control dialogControl, out TacDialogStatus status);

        /// <summary>
        /// Closes the system dialog and hands back its result.
        /// </summary>
        bool CloseSystemDialog(Control dialogControl, out object dialogResultObject);

        /// <summary>
        /// Gets whether a system dialog is open.
        /// </summary>
        bool IsSystemDialogOpen { get; }
    }

    /// <summary>
    /// The production screen and its applications, as the master serves them.
    /// </summary>
    public interface ITafProdScr : IProdScrLaunchServices
    {
    }

    /// <summary>
    /// Draws the operator's attention to the production screen.
    /// </summary>
    public interface ITafProdScrAttention
    {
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
