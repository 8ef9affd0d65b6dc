/*
 * Keeps every control placed in the main frame as an item in one list and hands each item out as a
 * descriptor counted up from 1. A launch goes from `CreateItem` through `CreateNewItem`, which
 * finds the assembly through the component manager, creates and installs the control, adds it to
 * the internal site's panels and makes it the active view when it is one. Closing runs through the
 * private `CloseItem`, which closes children first, disposes only the controls the master created
 * and then picks a new active view. The production screen is one registered item plus a list of
 * its applications, and its blinking is sent as reflector messages. `Initialize` has to run first,
 * since nearly every other member uses the site, the internal site or the component manager it
 * stores.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk.Runtime
{
    /// <summary>
    /// Creates, activates and closes the items of the runtime: the TACs, their child controls
    /// and the system dialog; keeps the active view and the production screen.
    /// </summary>
    internal sealed class TafMaster : ITafMaster, ITafProdScr, ITafProdScrAttention
    {
        #region Items

        /// <summary>
        /// A control that the master placed in the main frame.
        /// </summary>
        private sealed class TafItem
        {
            /// <summary>
            /// Lookups by control compare this field by reference.
            /// </summary>
            internal Control Control;
            internal TacContext Context;
            internal TacLaunchInfo LaunchInfo;
            /// <summary>
            /// Unique per item, taken from `++_lastDescriptor`, so the first item gets 1; this is
            /// the value callers hold in a `TacContainerContext`.
            /// </summary>
            internal IntPtr Descriptor;
            /// <summary>
            /// Null for top-level items; child controls and the system dialog point at the item
            /// they were opened over, and closing a parent closes them first.
            /// </summary>
            internal TafItem Parent;
            /// <summary>
            /// True only for items built by `CreateNewItem`: only these are disposed on close and
            /// only these are matched by `FindOpenItem`, so child controls and dialogs stay with
            /// their caller.
            /// </summary>
            internal bool Owned;
            /// <summary>
            /// Copied from the launch info, true for items without one, and changed later by
            /// `UpdateCloseButton`; `CloseActiveViewItem` refuses to close an item while it is
            /// false.
            /// </summary>
            internal bool CloseButton;
        }

        /// <summary>
        /// An application registered in the production screen.
        /// </summary>
        private sealed class ProdScrApp
        {
            /// <summary>
            /// The `ProdScrApp` object itself is the cookie that `RegisterApp` hands out and
            /// `UnregisterApp` takes back.
            /// </summary>
            internal object Control;
            internal string Assembly;
            internal string Type;
        }

        #endregion

        #region Members

        /// <summary>
        /// Category of the reflector messages that switch the production screen's button blinking
        /// on and off.
        /// </summary>
        private const string FlashButtonCategory = "TASKBARFLASHBUTTON";
        /// <summary>
        /// In creation order: `ActivateLastView` takes the last view in this order and `CloseItems`
        /// walks it backwards.
        /// </summary>
        private readonly ArrayList _items = new ArrayList();
        /// <summary>
        /// Emptied whenever the production-screen item is closed or fails to install.
        /// </summary>
        private readonly ArrayList _prodScrApps = new ArrayList();
        private ITafSite _site;
        private ITafInternalSite _internalSite;
        private ITafComponentManager _componentManager;
        /// <summary>
        /// Incremented before each use, so no item is given descriptor 0 by the first counts.
        /// </summary>
        private int _lastDescriptor;
        /// <summary>
        /// Null after `DeactivateItem` on the active item or when no view with a task-bar button is
        /// left.
        /// </summary>
        private TafItem _activeItem;
        /// <summary>
        /// The one item that `CloseAllItemsEx` leaves open.
        /// </summary>
        private TafItem _appRootItem;
        /// <summary>
        /// At most one system dialog at a time; `AddSystemDialog` refuses a second while this is
        /// set.
        /// </summary>
        private TafItem _dialogItem;
        private TafItem _prodScrItem;
        /// <summary>
        /// Set by `ActivateProdScr` and used by `DeactivateProdScr` only while that item is still
        /// in `_items`.
        /// </summary>
        private TafItem _viewBeforeProdScr;

        #endregion

        #region Private Methods

        /// <summary>
        /// A linear search by descriptor; a descriptor that was never handed out or whose item was
        /// closed gives null.
        /// </summary>
        private TafItem FindItem(IntPtr descriptor)
        {
            foreach (TafItem item in _items)
            {
                if (item.Descriptor == descriptor)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// `item.Control == control` compares a `Control` with an object, so this matches the same
        /// instance only.
        /// </summary>
        private TafItem FindItem(object control)
        {
            foreach (TafItem item in _items)
            {
                if (item.Control == control)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Only owned items count; the control type is compared exactly and the assembly name
        /// ignoring case, so "Views.dll" and "VIEWS.DLL" name the same TAC.
        /// </summary>
        private TafItem FindOpenItem(TacLaunchInfo launchInfo)
        {
            foreach (TafItem item in _items)
            {
                if (item.Owned && item.LaunchInfo.ControlType == launchInfo.ControlType &&
                    string.Equals(item.LaunchInfo.AssemblyName, launchInfo.AssemblyName, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// A view is a top-level item in the `Normal` or `ChildViewAsDialog` container; children
        /// are never views, whatever their container.
        /// </summary>
        private static bool IsView(TafItem item)
        {
            return item.Parent == null && (item.Context.ContainerType == TacContainerType.Normal ||
                item.Context.ContainerType == TacContainerType.ChildViewAsDialog);
        }

        /// <summary>
        /// Registers the item and gives it the next descriptor; the caller places the control in
        /// the frame itself.
        /// </summary>
        private TafItem AddItem(Control control, TacContext context, TacLaunchInfo launchInfo, TafItem parent, bool owned)
        {
            TafItem item = new TafItem();
            item.Control = control;
            item.Context = context;
            item.LaunchInfo = launchInfo;
            item.Descriptor = new IntPtr(++_lastDescriptor);
            item.Parent = parent;
            item.Owned = owned;
            // Items without launch info (child controls and dialogs) may always be closed by the
            // close button.
            item.CloseButton = launchInfo == null || launchInfo.CloseButton;
            _items.Add(item);
            return item;
        }

        /// <summary>
        /// Each context gets its own `TacTaskBarButtonInfo`, so setting its text for one item
        /// leaves other contexts unchanged.
        /// </summary>
        private static TacContext CreateContext(TacContainerType containerType)
        {
            TacContext context = new TacContext();
            context.ContainerType = containerType;
            context.TaskBarButtonInfo = new TacTaskBarButtonInfo();
            return context;
        }

        /// <summary>
        /// Returns null when the assembly is missing or the site rejects the control; other
        /// failures reach the outer catch and `ExceptionHelp.GenerateException`, after which null
        /// is returned if that call returns.
        /// </summary>
        private TafItem CreateNewItem(TacLaunchInfo launchInfo)
        {
            try
            {
                string path = _componentManager.FindAssembly(launchInfo.AssemblyName);
                if (path == null)
                {
                    NetTrace.Write("[Taf] TAC assembly '{0}' not found\n", launchInfo.AssemblyName);
                    return null;
                }
                // `GetType(..., true)` throws when the type is missing and the cast throws when it
                // is not a `Control`; both end in the outer catch with nothing added to `_items`.
                Control ctrl = (Control)Activator.CreateInstance(Assembly.LoadFrom(path).GetType(launchInfo.ControlType, true));
                TacContext context = CreateContext(launchInfo.ContainerType);
                context.IsFlashButton = launchInfo.IsFlashButton;
                // With no configured text the button shows the type's short name, e.g. an empty
                // `TaskBarText` for type `Shop.JogView` gives "JogView".
                context.TaskBarButtonInfo.Text = string.IsNullOrEmpty(launchInfo.TaskBarText) ? ctrl.GetType().Name : launchInfo.TaskBarText;
                context.TaskBarButtonInfo.Name = launchInfo.ControlType;
                context.TaskBarButtonInfo.ImagePath = launchInfo.TaskBarImagePath;
                // The item is in `_items` before `Install` runs, so a TAC that registers itself as
                // the production screen during installation is found by `FindItem`.
                TafItem item = AddItem(ctrl, context, launchInfo, null, true);
                // Set after `AddItem` because `IsView` reads the item; only views get a task-bar
                // button.
                item.Context.HasTaskBarButton = IsView(item);
                ITafTPAppControl tac = ctrl as ITafTPAppControl;
                if (tac != null)
                {
                    try
                    {
                        tac.Install(_site, launchInfo.InitData);
                    }
                    catch (Exception)
                    {
                        // A failed install undoes the registration, clears the production screen
                        // if the TAC had already registered as it, disposes the control and
                        // rethrows to the outer catch.
                        _items.Remove(item);
                        if (item == _prodScrItem)
                        {
                            _prodScrItem = null;
                            _prodScrApps.Clear();
                        }
                        ctrl.Dispose();
                        throw;
                    }
                }
                // The view active before this launch is hidden only once the new control is placed
                // and known to be a view.
                TafItem previous = _activeItem;

                // Per the site's contract a negative result is a failure, so the item is dropped
                // and its control disposed; 0 (an open one activated) still counts as success.
                if (_internalSite.AddControl(item.Context, ctrl, launchInfo.CreateNewInstance) < 0)
                {
                    _items.Remove(item);
                    ctrl.Dispose();
                    return null;
                }
                // Only views take over as the active item; TACs in other containers leave the
                // active view as it is.
                if (IsView(item))
                {
                    if (previous != null)
                    {
                        ShowView(previous, false);
                    }
                    SetActiveItem(item);
                }
                return item;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CreateNewItem", ex);
            }
            return null;
        }

        /// <summary>
        /// Activates an open view the way its task-bar button does.
        /// </summary>
        private bool ActivateOpenItem(TafItem item)
        {
            // Re-adding with `createNewInstance` false asks the site to bring the open control
            // forward; 0 and 1 both count as success.
            return _internalSite.AddControl(item.Context, item.Control, false) >= 0;
        }

        /// <summary>
        /// Shows or hides a view with its child views.
        /// </summary>
        private void ShowView(TafItem view, bool visible)
        {
            // Only children added as child views follow the parent; system children and the dialog
            // keep their visibility.
            view.Control.Visible = visible;
            foreach (TafItem item in _items)
            {
                if (item.Parent == view && item.Context.IsChildViewControl)
                {
                    item.Control.Visible = visible;
                }
            }
        }

        /// <summary>
        /// Publishes the active control through `RuntimeEnvironment._activeTac` and raises the
        /// close-button event that matches the item's `CloseButton`, the deactivate one when there
        /// is no item.
        /// </summary>
        private void SetActiveItem(TafItem item)
        {
            _activeItem = item;
            RuntimeEnvironment._activeTac = item == null ? null : item.Control;
            if (item != null && item.CloseButton)
            {
                TafReflector.ActivateCloseButton.Raise(this, EventArgs.Empty);
            }
            else
            {
                TafReflector.DeactivateCloseButton.Raise(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Makes the view of the last remaining task-bar button the active view.
        /// </summary>
        private void ActivateLastView()
        {
            // Keeps the last match in creation order, e.g. views A and C with a dialog B between
            // them give C; with no match the active item becomes null.
            TafItem last = null;
            foreach (TafItem item in _items)
            {
                if (IsView(item) && item.Context.HasTaskBarButton)
                {
                    last = item;
                }
            }
            if (last != null)
            {
                ShowView(last, true);
            }
            SetActiveItem(last);
        }

        /// <summary>
        /// Children are closed first over a copy of the list, because each recursive close removes
        /// from `_items` while the loop runs.
        /// </summary>
        private void CloseItem(TafItem item)
        {
            try
            {
                foreach (TafItem child in _items.ToArray())
                {
                    if (child.Parent == item)
                    {
                        CloseItem(child);
                    }
                }
                // The item leaves the panels and the list before the active view is chosen again,
                // so `ActivateLastView` cannot pick the closed item.
                _internalSite.RemoveControl(item.Context, item.Control);
                _items.Remove(item);
                if (item.Owned)
                {
                    item.Control.Dispose();
                }
                // References to the closed item are cleared so the dialog slot and the production
                // screen are free for the next one.
                if (item == _dialogItem)
                {
                    _dialogItem = null;
                }
                if (item == _prodScrItem)
                {
                    _prodScrItem = null;
                    _prodScrApps.Clear();
                }
                if (item == _activeItem)
                {
                    ActivateLastView();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CloseItem", ex);
            }
        }

        /// <summary>
        /// Walks a copy backwards so the newest top-level items close first; children are skipped
        /// because their parent closes them, and an item already gone through an earlier close is
        /// skipped by the `Contains` check.
        /// </summary>
        private void CloseItems(TafItem keep)
        {
            try
            {
                object[] items = _items.ToArray();
                for (int i = items.Length - 1; i >= 0; i--)
                {
                    TafItem item = (TafItem)items[i];
                    // A null `keep` matches no item, so every top-level item is closed.
                    if (item != keep && item.Parent == null && _items.Contains(item))
                    {
                        CloseItem(item);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CloseItems", ex);
            }
        }

        /// <summary>
        /// Adds an unowned item as a child of the parent named by the descriptor; false for an
        /// unknown parent, a null control or a rejected placement.
        /// </summary>
        private bool AddChild(ref TacContainerContext parentContainerContext, Control childControl, bool system)
        {
            try
            {
                TafItem parent = FindItem(parentContainerContext.Descriptor);
                if (parent == null || childControl == null)
                {
                    return false;
                }
                // A system child goes in the system panel (`Dialog` is an alias of
                // `CONTAINER_SYSTEM`) and is not marked as a child view, so `ShowView` leaves it
                // alone; a child view shares its parent's container and visibility.
                TacContext context = CreateContext(system ? TacContainerType.Dialog : parent.Context.ContainerType);
                context.IsChildViewControl = !system;
                if (_internalSite.AddControl(context, childControl, true) < 0)
                {
                    return false;
                }
                childControl.BringToFront();
                if (system)
                {
                    // For a system child its container is raised as well as the control.
                    childControl.Parent.BringToFront();
                }
                AddItem(childControl, context, null, parent, false);
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "AddChild", ex);
            }
            return false;
        }

        private bool CloseChild(ref TacContainerContext parentContainerContext, Control childControl)
        {
            try
            {
                TafItem item = FindItem(childControl);
                // The control must be a child item of exactly the parent given; otherwise nothing
                // is closed and false is returned.
                if (item == null || item.Parent == null || item.Parent.Descriptor != parentContainerContext.Descriptor)
                {
                    return false;
                }
                CloseItem(item);
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CloseChild", ex);
            }
            return false;
        }

        /// <summary>
        /// Null for an unknown descriptor or when the site has no button for the control.
        /// </summary>
        private Control GetTaskBarButton(ref TacContainerContext containerContext)
        {
            TafItem item = FindItem(containerContext.Descriptor);
            return item == null ? null : _internalSite.GetTaskBarButton(item.Control);
        }

        /// <summary>
        /// Same matching as `FindOpenItem`; with duplicate registrations the first one wins.
        /// </summary>
        private ProdScrApp FindProdScrApp(string assembly, string type)
        {
            foreach (ProdScrApp app in _prodScrApps)
            {
                if (string.Equals(app.Assembly, assembly, StringComparison.OrdinalIgnoreCase) && app.Type == type)
                {
                    return app;
                }
            }
            return null;
        }

        /// <summary>
        /// False without a registered production screen; the message carries that screen's task-bar
        /// button as its data.
        /// </summary>
        private bool SendBlink(string message)
        {
            try
            {
                if (_prodScrItem == null)
                {
                    return false;
                }
                TafReflectionMessage reflectorMessage = new TafReflectionMessage(FlashButtonCategory, message);
                reflectorMessage.Data = _internalSite.GetTaskBarButton(_prodScrItem.Control);
                TafReflector.SendTafReflectorMessage(reflectorMessage);
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "SendBlink", ex);
            }
            return false;
        }

        #endregion

        #region ITafMaster Members

        /// <summary>
        /// Hands the master the site services, the panels and the configuration.
        /// </summary>
        public void Initialize(ITafSite site, ITafInternalSite internalSite, ITafComponentManager componentManager)
        {
            // Must be called before the other members, which all use these three references.
            _site = site;
            _internalSite = internalSite;
            _componentManager = componentManager;
        }

        /// <summary>
        /// Creates the configured app root.
        /// </summary>
        public bool CreateAppRootItem()
        {
            try
            {
                // No configured app root gives false; when the app root is open already,
                // `CreateItem` hands back that item and it becomes `_appRootItem`.
                TacLaunchInfo launchInfo = _componentManager.AppRootInfo;
                TacContainerContext containerContext;
                if (launchInfo != null && CreateItem(ref launchInfo, out containerContext))
                {
                    _appRootItem = FindItem(containerContext.Descriptor);
                    return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CreateAppRootItem", ex);
            }
            return false;
        }

        /// <summary>
        /// Creates the configured system items, then tells that the start-up is ready.
        /// </summary>
        public bool CreateSystemItems()
        {
            // True only if every system item was created; one failure does not stop the rest.
            bool result = true;
            try
            {
                foreach (TacLaunchInfo info in _componentManager.SystemItemInfos)
                {
                    // The loop variable cannot be passed by `ref`, so each entry is copied first.
                    TacLaunchInfo launchInfo = info;
                    TacContainerContext containerContext;
                    result &= CreateItem(ref launchInfo, out containerContext);
                }
                // Sent even when some items failed, since `CreateItem` catches its own exceptions;
                // only an exception from the configuration itself skips it.
                TafReflector.SendTafReflectorMessage(new TafReflectionMessage("STARTUPREADY", string.Empty));
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CreateSystemItems", ex);
            }
            return result;
        }

        /// <summary>
        /// Creates an item; a view that is open already and not asked for a new instance is
        /// activated instead, any other open item hands back its descriptor. False when the TAC cannot be created.
        /// </summary>
        public bool CreateItem(ref TacLaunchInfo launchInfo, out TacContainerContext containerContext)
        {
            // A zero descriptor is what the caller gets on every false result.
            containerContext = new TacContainerContext();
            try
            {
                // Asking for a new instance skips the search; an open TAC that is not a view is
                // handed back as it is, without activation.
                TafItem item = launchInfo.CreateNewInstance ? null : FindOpenItem(launchInfo);
                if (item == null)
                {
                    item = CreateNewItem(launchInfo);
                }
                else if (IsView(item) && !ActivateOpenItem(item))
                {
                    item = null;
                }
                if (item != null)
                {
                    containerContext.Descriptor = item.Descriptor;
                    return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "CreateItem", ex);
            }
            return false;
        }

        /// <summary>
        /// Closes an item.
        /// </summary>
        public void CloseItem(ref TacContainerContext containerContext)
        {
            try
            {
                // An unknown descriptor is ignored.
                TafItem item = FindItem(containerContext.Descriptor);
                if (item != null)
                {
                    CloseItem(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CloseItem", ex);
            }
        }

        /// <summary>
        /// Closes the active view; false when there is none or it may not be closed.
        /// </summary>
        public bool CloseActiveViewItem()
        {
            try
            {
                // A view whose `CloseButton` is false stays open and the call returns false.
                if (_activeItem != null && _activeItem.CloseButton)
                {
                    CloseItem(_activeItem);
                    return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CloseActiveViewItem", ex);
            }
            return false;
        }

        /// <summary>
        /// Closes every item.
        /// </summary>
        public void CloseAllItems()
        {
            CloseItems(null);
        }

        /// <summary>
        /// Closes every item but the app root.
        /// </summary>
        public void CloseAllItemsEx()
        {
            CloseItems(_appRootItem);
        }

        /// <summary>
        /// Gets the control of the active view, or null.
        /// </summary>
        public object GetActiveItem()
        {
            return _activeItem == null ? null : _activeItem.Control;
        }

        /// <summary>
        /// Makes the view of a control the active one.
        /// </summary>
        public void ActivateItem(ref object item)
        {
            try
            {
                // Only the found item is shown and made active; the view active before is not
                // hidden here.
                TafItem found = FindItem(item);
                if (found != null)
                {
                    ShowView(found, true);
                    SetActiveItem(found);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ActivateItem", ex);
            }
        }

        /// <summary>
        /// Tells that the view of a control is no longer active.
        /// </summary>
        public void DeactivateItem(ref object item)
        {
            try
            {
                TafItem found = FindItem(item);
                if (found != null)
                {
                    // Clears only the field: `RuntimeEnvironment._activeTac` and the close-button
                    // state are left as they were until the next `SetActiveItem`.
                    ShowView(found, false);
                    if (found == _activeItem)
                    {
                        _activeItem = null;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "DeactivateItem", ex);
            }
        }

        /// <summary>
        /// Gets the context of the item of a control; a zero descriptor when it is no item.
        /// </summary>
        public TacContainerContext GetContainerContextForItem(object item)
        {
            // An unknown control gives a zero descriptor, the same as "no item".
            TacContainerContext containerContext = new TacContainerContext();
            TafItem found = FindItem(item);
            if (found != null)
            {
                containerContext.Descriptor = found.Descriptor;
            }
            return containerContext;
        }

        /// <summary>
        /// Shows a child view over its parent.
        /// </summary>
        public bool AddChildItem(ref TacContainerContext parentContainerContext, Control childControl)
        {
            return AddChild(ref parentContainerContext, childControl, false);
        }

        /// <summary>
        /// Closes a child view.
        /// </summary>
        public bool CloseChildItem(ref TacContainerContext parentContainerContext, Control childControl)
        {
            return CloseChild(ref parentContainerContext, childControl);
        }

        /// <summary>
        /// Shows a child control in the system panel.
        /// </summary>
        public bool AddSystemChildItem(ref TacContainerContext parentContainerContext, Control systemChildControl)
        {
            return AddChild(ref parentContainerContext, systemChildControl, true);
        }

        /// <summary>
        /// Closes a child control of the system panel.
        /// </summary>
        public bool CloseSystemChildItem(ref TacContainerContext parentContainerContext, Control systemChildControl)
        {
            return CloseChild(ref parentContainerContext, systemChildControl);
        }

        /// <summary>
        /// Gets the text of an item's task-bar button, empty when it has none.
        /// </summary>
        public string GetTaskBarButtonText(ref TacContainerContext parentContainerContext)
        {
            try
            {
                Control button = GetTaskBarButton(ref parentContainerContext);
                return button == null ? string.Empty : button.Text;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetTaskBarButtonText", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Sets the text of an item's task-bar button; false when it has none.
        /// </summary>
        public bool SetTaskBarButtonText(ref TacContainerContext parentContainerContext, string text)
        {
            try
            {
                Control button = GetTaskBarButton(ref parentContainerContext);
                if (button != null)
                {
                    button.Text = text;
                    return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "SetTaskBarButtonText", ex);
            }
            return false;
        }

        /// <summary>
        /// Sets whether the close button may close an item; the close button follows when the
        /// item is the active one.
        /// </summary>
        public void UpdateCloseButton(Control item, bool value)
        {
            try
            {
                TafItem found = FindItem(item);
                if (found != null)
                {
                    // Re-running `SetActiveItem` on the active item raises the close-button event
                    // that matches the new value.
                    found.CloseButton = value;
                    if (found == _activeItem)
                    {
                        SetActiveItem(found);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "UpdateCloseButton", ex);
            }
        }

        /// <summary>
        /// Gets whether the active view may be closed.
        /// </summary>
        public bool ShowCloseButton
        {
            get { return _activeItem != null && _activeItem.CloseButton; }
        }

        /// <summary>
        /// Opens a system dialog in the modal container; false when one is open already.
        /// </summary>
        public bool AddSystemDialog(ref TacContainerContext parentContainerContext, Control dialogControl, out TacDialogStatus status)
        {
            // The status stays `Cancel` for every false result.
            status = TacDialogStatus.Cancel;
            try
            {
                TacContext context = CreateContext(TacContainerType.Modal);
                // The site is asked only while no dialog is open, because `&&` stops at the first
                // false test.
                if (_dialogItem == null && _internalSite.AddControl(context, dialogControl, true) >= 0)
                {
                    // The dialog is unowned, so closing it removes it from the panels but does not
                    // dispose it; with an unknown parent descriptor it becomes a top-level item.
                    _dialogItem = AddItem(dialogControl, context, null, FindItem(parentContainerContext.Descriptor), false);
                    status = TacDialogStatus.OK;
                    return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "AddSystemDialog", ex);
            }
            return false;
        }

        /// <summary>
        /// Closes the system dialog and hands back its result.
        /// </summary>
        public bool CloseSystemDialog(Control dialogControl, out object dialogResultObject)
        {
            dialogResultObject = null;
            try
            {
                // Only the open dialog's own control closes it; a control that is not an
                // `ITacDialog` throws in the cast, which is caught, so false is returned and the
                // dialog stays open.
                if (_dialogItem != null && _dialogItem.Control == dialogControl)
                {
                    dialogResultObject = ((ITacDialog)dialogControl).DialogResultObject;
                    CloseItem(_dialogItem);
                    return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CloseSystemDialog", ex);
            }
            return false;
        }

        /// <summary>
        /// Gets whether a system dialog is open.
        /// </summary>
        public bool IsSystemDialogOpen
        {
            get { return _dialogItem != null; }
        }

        #endregion

        #region ITafProdScr Members

        /// <summary>
        /// Registers the production screen, an open TAC.
        /// </summary>
        public void RegisterProdScr(object prodScreen)
        {
            // A control that is not an item clears the production screen, after which
            // registrations and blinking return false.
            _prodScrItem = FindItem(prodScreen);
        }

        /// <summary>
        /// Registers an application of the production screen.
        /// </summary>
        public bool RegisterApp(object ctrl, string assembly, string type, out object cookie)
        {
            // Without a production screen nothing is registered and the cookie stays null; the
            // same assembly and type may be registered more than once.
            cookie = null;
            if (_prodScrItem == null)
            {
                return false;
            }
            ProdScrApp app = new ProdScrApp();
            app.Control = ctrl;
            app.Assembly = assembly;
            app.Type = type;
            _prodScrApps.Add(app);
            cookie = app;
            return true;
        }

        /// <summary>
        /// Unregisters an application; false when it was not registered.
        /// </summary>
        public bool UnregisterApp(object cookie)
        {
            // Removing a cookie that is not in the list does nothing, so the answer comes from the
            // `Contains` check before it.
            bool registered = _prodScrApps.Contains(cookie);
            _prodScrApps.Remove(cookie);
            return registered;
        }

        /// <summary>
        /// Gets whether an application is registered.
        /// </summary>
        public bool IsAppRunning(string assembly, string type)
        {
            return FindProdScrApp(assembly, type) != null;
        }

        /// <summary>
        /// Makes the production screen and an application's control the active, visible ones.
        /// </summary>
        public bool ActivateApplication(string assembly, string type)
        {
            try
            {
                ProdScrApp app = FindProdScrApp(assembly, type);
                // The production screen has to be activated first; an application whose object is
                // not a `Control` still counts as activated.
                if (app != null && ActivateProdScr())
                {
                    Control control = app.Control as Control;
                    if (control != null)
                    {
                        control.Show();
                        control.BringToFront();
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ActivateApplication", ex);
            }
            return false;
        }

        #endregion

        #region ITafProdScrAttention Members

        /// <summary>
        /// Starts the blinking of the production screen's task-bar button.
        /// </summary>
        public bool ActivateBlink()
        {
            return SendBlink("BLINKON");
        }

        /// <summary>
        /// Stops the blinking.
        /// </summary>
        public bool DeactivateBlink()
        {
            return SendBlink("BLINKOFF");
        }

        /// <summary>
        /// Makes the production screen the active view, as its task-bar button does.
        /// </summary>
        public bool ActivateProdScr()
        {
            try
            {
                if (_prodScrItem == null)
                {
                    return false;
                }
                // The previous view is only recorded when the active item changes, so a second
                // call cannot record the production screen itself; the site's result is not
                // checked.
                if (_activeItem != _prodScrItem)
                {
                    _viewBeforeProdScr = _activeItem;
                    ActivateOpenItem(_prodScrItem);
                }
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ActivateProdScr", ex);
            }
            return false;
        }

        /// <summary>
        /// Gives way to the view that was active before the production screen.
        /// </summary>
        public bool DeactivateProdScr()
        {
            try
            {
                if (_prodScrItem == null)
                {
                    return false;
                }
                // The earlier view comes back only while the production screen is active and that
                // view is still open; true is returned either way.
                if (_activeItem == _prodScrItem && _viewBeforeProdScr != null && _items.Contains(_viewBeforeProdScr))
                {
                    ActivateOpenItem(_viewBeforeProdScr);
                }
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "DeactivateProdScr", ex);
            }
            return false;
        }

        #endregion
    }
}
