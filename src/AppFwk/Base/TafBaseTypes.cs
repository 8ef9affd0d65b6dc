using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk.Base
{
    /// <summary>
    /// The containers of the main frame that a TAC can be placed in. The second names are
    /// aliases of the first ones for the same panels.
    /// </summary>
    public enum TacContainerType
    {
        CONTAINER_DEFAULT = 0,
        CONTAINER_CLIENT_VIEW,
        CONTAINER_SYSTEM,
        CONTAINER_STARTPANEL,
        CONTAINER_STATUSBAR,
        CONTAINER_TASKBAR,
        CONTAINER_QUICKSET,
        CONTAINER_DIALOG,
        CONTAINER_PLCFUNCBUTTON,
        Normal = CONTAINER_DEFAULT,
        ChildViewAsDialog = CONTAINER_CLIENT_VIEW,
        Dialog = CONTAINER_SYSTEM,
        Modal = CONTAINER_DIALOG,
        TaskBar = CONTAINER_TASKBAR,
        TaskBarItemCtrl = CONTAINER_QUICKSET,
        MouseUp = CONTAINER_PLCFUNCBUTTON
    }

    /// <summary>
    /// The states that the controls of the main frame can be set to.
    /// </summary>
    public enum EnableStates
    {
        Disabled = 0,
        Enabled = 1,
        Restore
    }

    /// <summary>
    /// The status of a system dialog that was asked to open.
    /// </summary>
    public enum TacDialogStatus
    {
        Cancel,
        OK
    }

    /// <summary>
    /// The text, name and image of a task-bar button.
    /// </summary>
    public class TacTaskBarButtonInfo
    {
        /// <summary>
        /// The text shown on the button.
        /// </summary>
        public string Text = string.Empty;
        /// <summary>
        /// The name of the button.
        /// </summary>
        public string Name = string.Empty;
        /// <summary>
        /// The resource name of the button's icon, empty for none.
        /// </summary>
        public string ImagePath = string.Empty;
    }

    /// <summary>
    /// How a TAC is placed in the main frame.
    /// </summary>
    public struct TacContext
    {
        /// <summary>
        /// The container of the TAC.
        /// </summary>
        public TacContainerType ContainerType;
        /// <summary>
        /// Whether the TAC has a task-bar button.
        /// </summary>
        public bool HasTaskBarButton;
        /// <summary>
        /// Whether that button can blink.
        /// </summary>
        public bool IsFlashButton;
        /// <summary>
        /// Whether the TAC is a child view over another view.
        /// </summary>
        public bool IsChildViewControl;
        /// <summary>
        /// The task-bar button of the TAC.
        /// </summary>
        public TacTaskBarButtonInfo TaskBarButtonInfo;
    }

    /// <summary>
    /// Identifies an item of the runtime; a zero descriptor is no item.
    /// </summary>
    public struct TacContainerContext
    {
        /// <summary>
        /// The descriptor of the item.
        /// </summary>
        public IntPtr Descriptor;
    }

    /// <summary>
    /// What to launch and how, as the configuration says it.
    /// </summary>
    public class TacLaunchInfo
    {
        /// <summary>
        /// The file name of the TAC's assembly.
        /// </summary>
        public string AssemblyName;
        /// <summary>
        /// The full name of the TAC's type.
        /// </summary>
        public string ControlType;
        /// <summary>
        /// Whether a new instance is created although one is open.
        /// </summary>
        public bool CreateNewInstance;
        /// <summary>
        /// The data handed to the TAC at its installation.
        /// </summary>
        public object InitData;
        /// <summary>
        /// The container of the TAC.
        /// </summary>
        public TacContainerType ContainerType = TacContainerType.Normal;
        /// <summary>
        /// The text of the TAC's task-bar button and of its start-panel entry.
        /// </summary>
        public string TaskBarText = string.Empty;
        /// <summary>
        /// The resource name of the TAC's icon.
        /// </summary>
        public string TaskBarImagePath = string.Empty;
        /// <summary>
        /// Whether the task-bar button can blink.
        /// </summary>
        public bool IsFlashButton;
        /// <summary>
        /// Whether the close button may close the TAC.
        /// </summary>
        public bool CloseButton = true;

        /// <summary>
        /// Gets a copy of the launch info.
        /// </summary>
        public TacLaunchInfo Clone()
        {
            return (TacLaunchInfo)MemberwiseClone();
        }
    }

    /// <summary>
    /// The configured control-panel entries.
    /// </summary>
    public class TacControlPanelInfos : List<TacLaunchInfo>
    {
    }

    /// <summary>
    /// The configured start-panel entries.
    /// </summary>
    public class TacStartPanelInfos : List<TacLaunchInfo>
    {
    }

    /// <summary>
    /// A control that is shown as a system dialog.
    /// </summary>
    public interface ITacDialog
    {
        /// <summary>
        /// Gets the result that the dialog hands back when it closes.
        /// </summary>
        object DialogResultObject { get; }
    }

    /// <summary>
    /// A TAC that is handed the site services when the runtime creates it.
    /// </summary>
    public interface ITafTPAppControl
    {
        /// <summary>
        /// Installs the TAC with the site services and its launch data.
        /// </summary>
        void Install(object site, object initData);
    }

    /// <summary>
    /// Keeps objects whose event handlers are pending.
    /// </summary>
    public interface IPendingEventHandlerObjects
    {
        /// <summary>
        /// Adds a pending object.
        /// </summary>
        void AddPendingObject(object obj);

        /// <summary>
        /// Removes a pending object.
        /// </summary>
        void RemovePendingObject(object obj);
    }
}
