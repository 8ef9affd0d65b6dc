/*
 * Acts as the internal site that places controls into the main frame's panels by container type
 * and keeps a task bar with one button per control that asks for one. The constructor creates the
 * `RuntimeEngine` with itself as environment, and `Start` delegates to that engine. Each button is
 * kept twice, in display order in `_btnTaskBarItems` and keyed by its control in
 * `_hashTaskBarItems`, while `_indexTaskBarItems` tracks the last list position. `_activeTac`
 * holds the control currently treated as active. Clicking a button shows its control, hides and
 * deactivates the previous one through the master, and selects the button. `AddControl` and
 * `RemoveControl` keep these structures in step.
 */
namespace DRAVEVIO.Robotics.WinCore.TPAppFwk
{
    using System;
    using System.Collections;
    using System.Drawing;
    using DRAVEVIO.Robotics.Dcl;
    using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
    using DRAVEVIO.Robotics.WinCore.TPAppFwk.Controls;
    using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
    using System.Windows.Forms;
    using DRAVEVIO.Robotics.Taf.Base;

    internal sealed class RuntimeEnvironment : ITafInternalSite
    {
        /// <summary>
        /// Vertical pixel offset used for task bar buttons and for controls placed in the task bar
        /// item container.
        /// </summary>
        private const int ButtonOffset = 2;
        private readonly RuntimeEngine _runtimeEngine;
        private readonly MainFrame _mf;
        /// <summary>
        /// Static and public, so this one active control is shared by every instance and readable
        /// from outside.
        /// </summary>
        public static Control _activeTac;
        /// <summary>
        /// Buttons in left-to-right order; a button's x position is its list index times 90.
        /// </summary>
        private ArrayList _btnTaskBarItems = new ArrayList(6);
        /// <summary>
        /// Position of the last button in `_btnTaskBarItems`, -1 when there are none; incremented
        /// on add and decremented on remove.
        /// </summary>
        private int _indexTaskBarItems = -1;
        /// <summary>
        /// Maps each parent control to its task bar button; lookups from a button back to its
        /// control scan this table.
        /// </summary>
        private Hashtable _hashTaskBarItems = new Hashtable();

        internal RuntimeEnvironment(MainFrame frame)
        {
            _mf = frame;
            // Passes this instance to the engine, which later hands it to the master in
            // `Initialize`.
            _runtimeEngine = new RuntimeEngine(this);
        }

        internal RuntimeEngine RuntimeEngine
        {
            get
            {
                return _runtimeEngine;
            }
        }

        internal bool Start()
        {
            bool result = false;

            try
            {
                result = _runtimeEngine.Start();
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "Start", exc);
            }

            return result;
        }

        public static string ActiveTac
        {
            get
            {
                // Yields the active control's `ToString()`, or an empty string when none is
                // active; stays null only if that call throws.
                string tacName = null;

                try
                {
                    if (_activeTac != null)
                    {
                        tacName = _activeTac.ToString();
                    }
                    else
                    {
                        tacName = string.Empty;
                    }
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException("RuntimeEnvironment.cs", "Get ActiveTac", exc);
                }

                return tacName;
            }
        }

        /// <summary>
        /// Returns null when the control has no task bar button.
        /// </summary>
        private TaskBarButton GetTaskBarButton(Control ctrl)
        {
            TaskBarButton taskBarButton = null;

            if (_hashTaskBarItems.ContainsKey(ctrl))
            {
                taskBarButton = (TaskBarButton)_hashTaskBarItems[ctrl];
            }

            return taskBarButton;
        }

        private void AddTaskBarButton(ref TacContext context, Control ctrlParent)
        {
            try
            {
                // The new control becomes active before its button is built.
                _activeTac = ctrlParent;
                // The context picks a flashing or a plain button; both use the component manager's
                // resources and task bar font.
                TaskBarButton btnTaskBarItem = context.IsFlashButton ? new TaskBarFlashButton(_runtimeEngine.TafComponentManager.ResourceManager, _runtimeEngine.TafComponentManager.TaskBarFont) : new TaskBarButton(_runtimeEngine.TafComponentManager.ResourceManager, _runtimeEngine.TafComponentManager.TaskBarFont);

                // Incremented before the list add so it equals the new button's index; for
                // example, the third button gets index 2 and is placed at (180, 2).
                _indexTaskBarItems++;
                _hashTaskBarItems.Add(ctrlParent, btnTaskBarItem);

                btnTaskBarItem.Location = new Point(_indexTaskBarItems * 90, ButtonOffset);
                btnTaskBarItem.Text = context.TaskBarButtonInfo.Text; 
                btnTaskBarItem.Name = context.TaskBarButtonInfo.Name;
                

                try
                {
                    // The icon is only looked up when a path is given; a failed lookup is traced
                    // and the button is kept without an icon.
                    if (context.TaskBarButtonInfo.ImagePath != string.Empty)
                    {
                        btnTaskBarItem.TaskBarIcon = (Image)(_runtimeEngine.TafComponentManager.ResourceManager.GetObject(context.TaskBarButtonInfo.ImagePath));
                    }
                }
                catch (Exception exc)
                {
                    ExceptionHelp.TraceUnhandledSystemExceptions(this, "AddTaskBarButton", exc, "Image path for taskbar button not found: " + context.TaskBarButtonInfo.ImagePath);
                }

                btnTaskBarItem.TaskBarButtonPressed += new EventHandler(btnTaskBarItem_Click);
                _btnTaskBarItems.Add(btnTaskBarItem);

                // Without a main frame, the button is tracked but neither shown nor selected.
                if (_mf != null)
                {
                    TafPanel ctrlDest = _mf[TacContainerType.TaskBar];

                    ctrlDest.Controls.Add(btnTaskBarItem);
                    // Clearing every selection first leaves the new button as the only selected
                    // one.
                    ClearTaskBarButtonSelect();
                    ((TaskBarButton)_btnTaskBarItems[_indexTaskBarItems]).Selected = true;
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "AddTaskBarButton", exc);
            }
        }

        private void RemoveTaskBarButton(Control ctrlParent)
        {
            try
            {
                // Nothing is removed when no buttons exist; otherwise the index is decremented
                // first, so afterwards it points at the new last button.
                if (_indexTaskBarItems >= 0)
                {
                    _indexTaskBarItems--;
                }
                else
                {
                    return;
                }

                TaskBarButton btnTaskBarItem = (TaskBarButton)_hashTaskBarItems[ctrlParent];

                // The button leaves the panel, list and table together, and the rest are re-laid
                // out.
                if (_mf[TacContainerType.TaskBar].Controls.Count > 0)
                {
                    _mf[TacContainerType.TaskBar].Controls.Remove(btnTaskBarItem);
                    _btnTaskBarItems.Remove(btnTaskBarItem);
                    _hashTaskBarItems.Remove(ctrlParent);
                    // Closes the gap left by the removed button; for example, removing the middle
                    // of buttons at x 0, 90 and 180 leaves them at 0 and 90.
                    LayoutTaskBarButtons();
                }

                // When the removed control was active, the last remaining button is selected and
                // its control is found by scanning the table and made active; that control is not
                // shown here.
                if (_mf[TacContainerType.TaskBar].Controls.Count > 0 && ctrlParent == _activeTac)
                {
                    ((TaskBarButton)_btnTaskBarItems[_indexTaskBarItems]).Selected = true;
                    foreach (DictionaryEntry entry in _hashTaskBarItems)
                    {
                        if (entry.Value == _btnTaskBarItems[_indexTaskBarItems])
                        {
                            _activeTac = (Control)entry.Key;
                        }
                    }
                }

                // Disposed only after it is detached from the panel and both collections.
                btnTaskBarItem.Dispose();
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "RemoveTaskBarButton", exc);
            }
        }

        private void ClearTaskBarButtonSelect()
        {
            try
            {
                foreach (object btnTaskBarItem in _btnTaskBarItems)
                {
                    ((TaskBarButton)btnTaskBarItem).Selected = false;
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ClearTaskBarButtonSelect", exc);
            }
        }

        /// <summary>
        /// Places buttons 90 pixels apart by list order, starting at x 0.
        /// </summary>
        private void LayoutTaskBarButtons()
        {
            try
            {
                int offset = 0;

                foreach (TaskBarButton btnTaskBarItem in _btnTaskBarItems)
                {
                    btnTaskBarItem.Location = new Point(offset * 90, ButtonOffset);
                    offset++;
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "LayoutTaskBarButtons", exc);
            }
        }

        private void btnTaskBarItem_Click(object sender, EventArgs e)
        {
            try
            {
                TaskBarButton taskBarButton = (TaskBarButton)sender;
                ICollection keys = _hashTaskBarItems.Keys;

                // need to find the parent control regarding the TaskBarButton
                // pressed and activate it
                foreach (Control ctrlHashKey in keys)
                {
                    // The control is found by comparing each table value with the clicked button.
                    if (taskBarButton.Equals(_hashTaskBarItems[ctrlHashKey]))
                    {
                        object activatingTAC = ctrlHashKey;
                        object deactivatingTAC = _activeTac;
                        // Computed before any change, so deactivation happens only when a
                        // different control was active and the clicked button was not already
                        // selected.
                        bool deactivateFlag = _activeTac != null && _activeTac != ctrlHashKey && !taskBarButton.Selected;

                        // need to change the order of operations in order to hide..
                        if (!taskBarButton.Selected)
                        {
                            // The new control is shown before the old one is hidden.
                            ctrlHashKey.Show();  
                        }
                        // first the control we want to hide and then... 
                        if (deactivateFlag)
                        {
                            _activeTac.Hide();
                            _runtimeEngine.TafMaster.DeactivateItem(ref deactivatingTAC);
                        }
                        // show the new control and activate it..
                        if (!taskBarButton.Selected)
                        {
                            _runtimeEngine.TafMaster.ActivateItem(ref activatingTAC);
                            ClearTaskBarButtonSelect();
                            taskBarButton.Selected = true;
                        }

                        // Even a click on an already selected button reaches this point: no show
                        // or activation happens, but the control is still marked active and a
                        // message is sent.
                        _activeTac = ctrlHashKey;

                        // generate tafreflector messages
                        TafReflectionMessage reflectorMessage = new TafReflectionMessage("TASK BAR ITEM", "ACTIVATED");

                        // The reflector message carries the clicked button as its data.
                        reflectorMessage.Data = taskBarButton;

                        TafReflector.SendTafReflectorMessage(reflectorMessage);

                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "btnTaskBarItem_Click", exc);
            }
        }

        int ITafInternalSite.AddControl(TacContext context, Control ctrl, bool createNewInstance)
        {
            // Returns -1 for a null control, on an exception, or when the container is missing and
            // the type is not `MouseUp`; 1 after adding or for `MouseUp` with no container; 0 when
            // a single-instance control is already present.
            int result = -1;

            if (ctrl == null)
            {
                return result;
            }

            try
            {
                ctrl.Location = new Point(0, 0);
                TafPanel container = _mf[context.ContainerType];

                // if the container type is MouseUp there is no container
                // to add the control to
                if (container == null && context.ContainerType == TacContainerType.MouseUp)
                {
                    return 1;
                }

                if (container != null)
                {
                    // A modal container is brought to the front and shown, and the main frame is
                    // disabled until `RemoveControl` re-enables it.
                    if (context.ContainerType == TacContainerType.Modal)
                    {
                        container.BringToFront();
                        _mf.Enable(false);   // disable the main frame
                        container.Enabled = true;
                        container.Visible = true;
                        CenterDialog(container, ctrl);
                        container.Show();
                    }
                    
                    if (context.ContainerType == TacContainerType.Dialog)
                    { 
                        CenterDialog(container, ctrl);
                    }
                    
                    if (context.ContainerType == TacContainerType.TaskBarItemCtrl)
                    { 
                        // Task bar item controls fill the container, shifted down by the button
                        // offset.
                        ctrl.Location = new Point(0, ButtonOffset);
                        ctrl.Size = container.Size;
                    }

                    // `&&` binds tighter than `||`, so `ChildViewAsDialog` is always
                    // single-instance and `Normal` only when no new instance is requested.
                    if (context.ContainerType == TacContainerType.ChildViewAsDialog || context.ContainerType == TacContainerType.Normal && !createNewInstance)
                    {
                        // maintain only one instance of those tacs
                        if (container.Controls.Contains(ctrl))
                        {
                            // Re-adding a control that is present but not active switches to it by
                            // simulating a click on its button.
                            if (ctrl != _activeTac)
                            {
                                TaskBarButton taskBarButton = GetTaskBarButton(ctrl);
                                if (taskBarButton != null)
                                {
                                    btnTaskBarItem_Click(taskBarButton, EventArgs.Empty);
                                }
                            }

                            return 0;
                        }
                    }

                    container.Controls.Add(ctrl);

                    if (context.ContainerType == TacContainerType.Normal ||
                        context.ContainerType == TacContainerType.ChildViewAsDialog)
                    {
                        // Controls with a button get one and become active; others clear every
                        // button selection unless they are child views.
                        if (context.HasTaskBarButton)
                        {
                            AddTaskBarButton(ref context, ctrl);
                            _activeTac = ctrl;
                        }
                        else
                        {
                            // deselect any selected taskbar button created so far
                            if (!context.IsChildViewControl)
                            {
                                ClearTaskBarButtonSelect();
                            }
                        }
                    }

                    return 1;
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafInternalSite.AddControl", exc);
            }

            return result;
        }

        private void CenterDialog(TafPanel container, Control ctrl)
        {
            try
            {
                // Centers the control in a 640 by 390 area starting 45 pixels down. For example, a
                // 400 by 200 control gives x 120 and y 95 + 45 = 140. An 800 by 300 control gives
                // x -80, clamped to 0, and y 90.
                int newX = ((640 - ctrl.Size.Width) / 2);
                int newY = ((390 - ctrl.Size.Height) / 2) + 45;

                if (newX < 0)
                {
                    newX = 0;
                }

                if (newY < 45)
                {
                    newY = 45;
                }

                container.Location = new Point(newX, newY);

                // Too large a control in either dimension caps the container at 640 by 390;
                // otherwise the container takes the control's size.
                if (ctrl.Size.Width > 640 || ctrl.Size.Height > 390)
                {
                    container.Size = new Size(640, 390);
                }
                else
                {
                    container.Size = ctrl.Size;
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "CenterDialog", exc);
            }
        }

        void ITafInternalSite.RemoveControl(TacContext context, Control ctrl)
        {
            try
            {
                if (
                    context.ContainerType == TacContainerType.Normal || 
                    context.ContainerType == TacContainerType.ChildViewAsDialog
                    )
                {
                    // The task bar button is removed first, which may change the active control.
                    if (context.HasTaskBarButton)
                    {
                        RemoveTaskBarButton(ctrl);
                    }
                }

                TafPanel container = _mf[context.ContainerType];

                if (context.ContainerType == TacContainerType.Dialog)
                {
                    container.Visible = false;
                    container.Enabled = false;
                }

                // Undoes the modal setup from `AddControl`: re-enables the main frame, hides and
                // disables the container, and sends it to the back.
                if (context.ContainerType == TacContainerType.Modal)
                {
                    _mf.Enable(true);    //activate the main frame
                    container.Visible = false;
                    container.Enabled = false;
                    container.SendToBack();
                    
                }

                // The control is removed only when it is actually found among the container's
                // children.
                if (container != null && container.Controls.Count > 0)
                {
                    foreach (Control c in container.Controls)
                    {
                        if (c.Equals(ctrl))
                        {
                            container.Controls.Remove(ctrl);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafInternalSite.RemoveControl", exc);
            }
        }

        void ITafInternalSite.CloseAll()
        {
        }

        int ITafInternalSite.ButtonsCount
        {
            get
            {
                int buttonsCount = 0;

                try
                {
                    // Counts the controls in the task bar panel rather than the button list.
                    buttonsCount = _mf[TacContainerType.TaskBar].Controls.Count;
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "ITafInternalSite.ButtonsCount", exc);
                }

                return buttonsCount;
            }
        }

        Control ITafInternalSite.GetTaskBarButton(Control ctrlParent)
        {
            try
            {
                // Returns null when the control has no task bar button.
                if (_hashTaskBarItems.Contains(ctrlParent))
                {
                    return (Control)_hashTaskBarItems[ctrlParent];
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafInternalSite.GetTaskBarButton", exc);
            }

            return null;
        }
    }
}
