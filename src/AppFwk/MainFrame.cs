/*
 * Builds the borderless 640x480 main window of the framework, gives out its fixed panels by
 * container type, and drives the runtime's start-up and shut-down. The constructor creates the
 * RuntimeEnvironment and the panels, then registers close-button, close and category handlers with
 * TafReflector. Load posts StartRuntime, which shows a start-up image, synchronizes and starts the
 * runtime. Later STARTUPREADY, RESTART and notify messages swap images and switch taskbar buttons.
 * Two Enable methods and EnableX disable and later restore the form's top-level controls through
 * stacks of saved Enabled states. ShutDown, guarded by a closed flag, can be reached from
 * OnClosing, the CloseTaf message or a failed start.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Runtime;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Controls;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using System.Threading;

#pragma warning disable 1591
namespace DRAVEVIO.Robotics.WinCore.TPAppFwk
{
	/// <summary>
	/// Besides the window work, it implements IPendingEventHandlerObjects as a lock-guarded list of
	/// objects.
	/// </summary>
	public class MainFrame : System.Windows.Forms.Form,
	    IPendingEventHandlerObjects
	{
		/// <summary>
		/// Guards _pendingObjects in the two IPendingEventHandlerObjects methods, which may run on
		/// other threads.
		/// </summary>
		private object _lockPendingObjects = new object();
        /// <summary>
        /// Used only by EnableX; each entry is a DictionaryEntry pairing the calling control with a
        /// Hashtable that maps each affected control to its Enabled value before the change.
        /// </summary>
        private Stack _stckPrevEnableStates;
        private readonly RuntimeEnvironment _runtimeEnvironment;
		private ArrayList _pendingObjects;
        private CloseButton _btnClose;
		private TafPanel _pnlTaskbarCntr;
		private TafPanel _pnlStartPanelCntr;
		private TafPanel _pnlStatusBarCntr;
		private TafPanel _pnlQuicksetCntr;
		private TafPanel _pnlClientViewCntr;
		private TafPanel _pnlDialogCntr;
		private TafPanel _pnlSystemCntr;
        private System.ComponentModel.Container components;
        /// <summary>
        /// Hashtable snapshots pushed by Enable when the caller is this frame; while any remain,
        /// AllowActiveCloseButton is false.
        /// </summary>
        private Stack _tafStates;
        /// <summary>
        /// Snapshots pushed by Enable for any caller other than this frame; kept apart so they
        /// cannot pop the frame's own snapshots.
        /// </summary>
        private Stack _tmpStates;
	    /// <summary>
	    /// Set by ShutDown before it calls Close, so the OnClosing that Close raises does not run
	    /// ShutDown a second time.
	    /// </summary>
	    private bool _closed;
	    private const string FormNotifyCategory = "TafFormBase.Notify";
	    /// <summary>
	    /// Cleared by OnDeactivate and Enable(false), set by OnActivated and Enable(true); the
	    /// close button can only become enabled while this is true.
	    /// </summary>
	    private bool _enabled = true;
	    /// <summary>
	    /// Stored by the ImageFile setter so the STARTUPREADY message can reapply it after the
	    /// start-up image.
	    /// </summary>
	    private string _backgroundImageFilename;

		public MainFrame()
		{
			try
            {
                Name = "TafUI";
                // Runtime
                _runtimeEnvironment = new RuntimeEnvironment(this);

				//
				// Required for Windows Form Designer support
				//
				InitializeComponent();

				// Names are set here rather than in InitializeComponent; the panel objects only
				// exist once that method has run.
				_pnlTaskbarCntr.Name	= "TaskBarPanel";
				_pnlStartPanelCntr.Name	= "StartPanel";
				_pnlStatusBarCntr.Name	= "StatusBarPanel";
				_pnlQuicksetCntr.Name	= "QuickSetPanel";
				_pnlClientViewCntr.Name	= "ClientViewPanel";
				_pnlDialogCntr.Name		= "DialogPanel";
				_pnlSystemCntr.Name		= "SystemPanel";

				// Handlers are registered with this form as owner; Dispose removes them with the
				// same pairs.
				TafReflector.ActivateCloseButton.Add(this, Activate_TafCloseButton);
				TafReflector.DeactivateCloseButton.Add(this, Deactivate_TafCloseButton);
				TafReflector.HideCloseButton.Add(this, Hide_TafCloseButton);
				TafReflector.ShowCloseButton.Add(this, Show_TafCloseButton);
				TafReflector.CloseTaf.Add(this, CloseApplication);
                // All three categories arrive in ReflectorMessage, which branches on the category
                // text.
                TafReflector.SubscribeCategory(this, ReflectorMessage,
                    new string[] {MainFrame.FormNotifyCategory, "STARTUPREADY", "RESTART"});
            }
            catch (Exception e)
            {
                // Construction errors go to ExceptionHelp with the method name instead of being
                // handled here.
                ExceptionHelp.GenerateException(this, "MainFrame", e);
            }
		}

        /// <summary>
        /// Read by _createCloseButton to reach the resource manager for the button images.
        /// </summary>
        internal RuntimeEnvironment RuntimeEnvironment
        {
            get { return _runtimeEnvironment; }
        }

	    /// <summary>
	    /// Creates the close button on first access, so the four show/hide and activate/deactivate
	    /// handlers never see a null button. Code that reads _btnClose directly may still see null
	    /// before that.
	    /// </summary>
	    private CloseButton CloseButton
	    {
            get
            {
                try
                {
                    if (_btnClose == null)
                        _createCloseButton();
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get CloseButton", e);
                }
                return _btnClose;
            }
	    }

	    /// <summary>
	    /// Maps a container type to its panel. CONTAINER_DEFAULT and CONTAINER_CLIENT_VIEW both
	    /// return the client view panel. CONTAINER_PLCFUNCBUTTON and any unlisted type return null,
	    /// and unlisted types also show a message box.
	    /// </summary>
	    internal TafPanel this[TacContainerType containerType]
		{
			get
			{
			    TafPanel cntr = null;
				try
				{
					switch (containerType)
					{
						// Default & ClientView container are currently the same
					    case TacContainerType.CONTAINER_DEFAULT:
						case TacContainerType.CONTAINER_CLIENT_VIEW:
                            cntr = _pnlClientViewCntr;
                            break;
                        case TacContainerType.CONTAINER_SYSTEM:
                            cntr = _pnlSystemCntr;
                            // The system panel starts hidden and disabled; asking for it is what
                            // makes it visible and usable.
                            cntr.Visible = true;
                            cntr.Enabled = true;
                            break;
						case TacContainerType.CONTAINER_STARTPANEL:
							cntr = _pnlStartPanelCntr;
							break;
						case TacContainerType.CONTAINER_STATUSBAR:
							cntr = _pnlStatusBarCntr;
							break;
						case TacContainerType.CONTAINER_TASKBAR:
							cntr = _pnlTaskbarCntr;
							break;
						case TacContainerType.CONTAINER_QUICKSET:
							cntr = _pnlQuicksetCntr;
							break;
						case TacContainerType.CONTAINER_DIALOG:
							cntr = _pnlDialogCntr;
							break;
						case TacContainerType.CONTAINER_PLCFUNCBUTTON:
							break;
						default:
							string text = string.Format("The container type [{0}] is currently not supported!", containerType);
							MessageBox.Show(text, "TAF");
							break;
					}
				}
				catch(Exception ex)
				{
					ExceptionHelp.GenerateException(this, "this", ex);
				}
                return cntr;
			}
		}

        /// <summary>
        /// Safe to call repeatedly; each stack is created only once and existing entries are kept.
        /// </summary>
        private void CreateStacks()
        {
            try
            {
                if (_tafStates == null)
                    _tafStates = new Stack();
                if (_tmpStates == null)
                    _tmpStates  = new Stack();
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CreateStacks", ex);
            }
        }

        /// <summary>
        /// Pops entries one by one until the stack is empty; a null stack is ignored.
        /// </summary>
        private void ClearStack(Stack stack)
        {
            try
            {
                if (stack != null)
                {
                    while (stack.Count > 0)
                        stack.Pop();
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ClearStack", ex);
            }
        }

        /// <summary>
        /// Enable or disable the MainFrame. Disable deactivates all controls on the MainFrame, Enable the restores previous state. 
        /// Actually CloseButton is not affected!!!
        /// </summary>
        /// <param name="caller">The calling control</param>
        /// <param name="eState">Enabled = 1, Disable = 0</param>
        internal void Enable(Control caller, EnableStates eState)
        {
            // Snapshots go to _tafStates when the frame itself is the caller and to _tmpStates
            // otherwise. A foreign call made while the frame has nothing pushed empties _tmpStates
            // and changes nothing, so other callers only take effect inside a frame-level disable.
            try
            {
                CreateStacks();
                Stack stckState = _tafStates;
                bool bEnable = EnableStates.Enabled == eState;

                // In case of a multicontainer TAC i.e. the TPEditor, 
                // the called Enable methods are from the editor and
                // not from the TPView, that is responsible for
                // disabling all MainFrame controls.
                // Therefore the temporary stack is used, which
                // in the end will be cleared!
                if (!caller.Equals(this))
                { 
                    stckState = _tmpStates; 
                    if (_tafStates.Count == 0)
                    {
                        _tmpStates.Clear();
                        return;
                    }
                }
   
                // Hashtable that records all controls and their Enabled/Disabled state
                Hashtable htStates = new Hashtable();
                // Enabled and Disabled both save the current states and then set every control to
                // the same value. Restore pops only the newest snapshot. For example, Disable
                // twice then Restore once leaves everything disabled, because the second snapshot
                // recorded the already disabled states.
                switch (eState)
                {
                    case EnableStates.Disabled:
                    case EnableStates.Enabled:
                        SetAndSaveStates(caller, bEnable, false, htStates);
                        stckState.Push(htStates);
                        break;
                    case EnableStates.Restore:
                        // Restore with no saved snapshot is a no-op.
                        if (stckState.Count == 0)
                            return;
                        htStates = (Hashtable)stckState.Pop();
                        SetAndSaveStates(caller, bEnable, true, htStates);
                        break;
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Enable", ex);
            }
        }

        /// <summary>
        /// Walks only the form's direct children, which are the panels plus the close button once
        /// created. On restore, every child must have an entry; a missing one makes the bool
        /// unboxing throw, which stops the loop and goes to the handler.
        /// </summary>
        private void SetAndSaveStates(Control caller, bool bEnable, bool restore, Hashtable htStates)
        {
            try
            {
                foreach (Control control in Controls)
                {
                    // The CloseButton is treated separately.
                    if (control != _btnClose)
                    {
                        if (restore)
                            control.Enabled = (bool)htStates[control];
                        else
                        {
                            htStates.Add(control, control.Enabled);
                            control.Enabled = bEnable;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this, "SetAndSaveStates", ex);
            }
        }

        /// <summary>
        /// True only while the form is enabled, no frame snapshot is outstanding, and either no
        /// TafMaster exists or it allows the close button. If reading the master throws, the result
        /// keeps the value of _enabled.
        /// </summary>
        private bool AllowActiveCloseButton
        {
            get
            {
                bool result = _enabled; // Form Main enabled and not resizing
                try
                {
                    if (_enabled)
                    {
                        ITafMaster tafMaster = _runtimeEnvironment.RuntimeEngine.TafMaster;
                        if ((_tafStates != null && _tafStates.Count > 0) || (tafMaster != null && !tafMaster.ShowCloseButton))
                            result = false;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "get AllowActiveCloseButton", ex);
                }
                return result;
            }
        }

        #pragma warning disable 1587
/// <summary>
/// Prepare method to enable a tp func button disabling another (can be used to titan lock TP)
/// </summary>
/// <param name="caller">Control, since Enable only processes the events that are coming from a TPView it shall alwase be this</param>
/// <param name="eState">State to set to form</param>
        #pragma warning restore 1587
        internal void EnableX(Control caller, EnableStates eState)
        {
         	// Works alongside Enable with its own stack, and records which control pushed each
         	// snapshot.
         	if (_stckPrevEnableStates == null)
                _stckPrevEnableStates = new Stack();

            Hashtable htStates = null;
            bool bEnable = EnableStates.Enabled == eState;
 
            switch (eState)
            {
                case EnableStates.Disabled:
                case EnableStates.Enabled:
                    // If the same non-frame control is already on top, a repeated lock pushes
                    // nothing; the frame itself always pushes a new snapshot.
                    if (_stckPrevEnableStates.Count > 0)
                    {
                        DictionaryEntry deObject = (DictionaryEntry)_stckPrevEnableStates.Peek();
                        Control controlCaller = (Control)deObject.Key;
                        if (caller == controlCaller && caller != this)
                            break; // lock set only on first call by this.
                    }
                    htStates = new Hashtable();
                    _stckPrevEnableStates.Push(new DictionaryEntry(caller,htStates));

                    foreach (Control control in Controls)
                    {
                        // The CloseButton is treated separately.
                        if (!(control is CloseButton) || caller == this)
                        {
                        htStates.Add(control, control.Enabled);
                        control.Enabled = bEnable;
                        }
                    }
                    break;
                case EnableStates.Restore:
                    if (_stckPrevEnableStates.Count == 0)
                        return;
                    // The top entry is always popped, but its states are applied only if it
                    // belongs to this caller or it was the last entry. For example, if A pushes,
                    // then B pushes, then A restores, B's entry is dropped and nothing changes.
                    DictionaryEntry deRestore = (DictionaryEntry)_stckPrevEnableStates.Pop();
                    Control enableCaller = (Control) deRestore.Key;
                    htStates = (Hashtable)deRestore.Value;

                    if (caller == enableCaller || _stckPrevEnableStates.Count == 0)
                        foreach (DictionaryEntry entry in htStates)
                        {
                            Control control = (Control)entry.Key;
                            control.Enabled = (bool)entry.Value;
                        }
                    break;
            }
        }

        /// <summary>
        /// Allow major activate/deactivation of the whole mainframe.
        /// </summary>
        /// <param name="enable">If true enable mainframe if false disable</param>
        internal void Enable(bool enable)
		{
			try
			{
                // Set first so that AllowActiveCloseButton, read inside Activate_TafCloseButton,
                // sees the new value.
                _enabled = enable;

                if (enable)
                {
                    // Restore must run before the button is re-activated; while a frame snapshot
                    // is still on the stack, AllowActiveCloseButton stays false.
                    Enable(this, EnableStates.Restore);
                    Activate_TafCloseButton(null, EventArgs.Empty);
                }
                else
                {
                    // Each Enable(false) pushes one snapshot, so two disables need two
                    // Enable(true) calls before the close button can come back.
                    Enable(this, EnableStates.Disabled);
                    Deactivate_TafCloseButton(null, EventArgs.Empty);
                }
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Enable", ex);
			}
		}

		/// <summary>
		/// Does nothing unless disposing is true.
		/// </summary>
		protected override void Dispose(bool disposing) 
		{
            // This method has a pseudo try-catch block to catch all system
            // exceptions that might be at this point. This implementation is
            // used, to be able to continue with the 'sub-dispose' in the case
            // of an Ex, to prevent memory from being leaked.
            try
            {
                if(disposing) 
                {
                    if (components != null) 
                    {
                        try
                        {
                            // Only ObjectDisposedException is caught here; any other exception
                            // skips to the outer handler, and the unsubscribe and base.Dispose
                            // steps below do not run.
                            components.Dispose();
                        }
                        catch(System.ObjectDisposedException e)
                        {
                            NetTrace.Write("[Taf] MainFrame components.Dispose failed: {0}\n", e.ToString());
                        }
                    }

                    TafReflector.ActivateCloseButton.Remove(this, Activate_TafCloseButton);
                    TafReflector.DeactivateCloseButton.Remove(this, Deactivate_TafCloseButton);
                    TafReflector.HideCloseButton.Remove(this, Hide_TafCloseButton);
                    TafReflector.ShowCloseButton.Remove(this, Show_TafCloseButton);
                    TafReflector.CloseTaf.Remove(this, CloseApplication);
                    // Only the notify category is named here, although the constructor subscribed
                    // three.
                    TafReflector.UnsubscribeCategory(this, ReflectorMessage,
                        new string[] {MainFrame.FormNotifyCategory});
                    try 
                    {
                        // Wrapped on its own so a failure in the base Form disposal is logged
                        // rather than passed on.
                        base.Dispose( disposing );
                    }
                    catch (Exception e)
                    {
                        NetTrace.Write("[Taf] MainFrame base.Dispose: {0}\n", e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "Dispose", e);
            }
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Layout of the 480-high client area: a 45-high top row with the start panel (x 0 to 90)
		/// and the status bar (90 to 590), leaving 590 to 640 for the close button. A 45-high
		/// bottom row at y 435 holds the taskbar (0 to 550) and quickset (550 to 640). Client view,
		/// system and dialog panels overlap at (0,45) with size 640x390. System and dialog panels
		/// start hidden and disabled. Because earlier children are above later ones in WinForms
		/// z-order, the system panel lies above the client view.
		/// </summary>
		private void InitializeComponent()
		{
			try
			{
				_pnlTaskbarCntr		= new TafPanel();
				_pnlStartPanelCntr  = new TafPanel();
				_pnlStatusBarCntr	= new TafPanel();
				_pnlQuicksetCntr	= new TafPanel();
				_pnlSystemCntr		= new TafPanel();
				_pnlClientViewCntr  = new TafPanel();
				_pnlDialogCntr	= new TafPanel();

				//
				// _pnlTaskbarCntr Container
				//
                _pnlTaskbarCntr.BackColor = Color.White;
                _pnlTaskbarCntr.Location = new System.Drawing.Point(0, 435);
				_pnlTaskbarCntr.Size = new System.Drawing.Size(550, 45);

				//
				// _pnlStartPanelCntr Container
				//
                _pnlStartPanelCntr.BackColor = Color.White;
				_pnlStartPanelCntr.Location = new System.Drawing.Point(0,0);
				_pnlStartPanelCntr.Size = new System.Drawing.Size(90, 45);

				//
				// _pnlStatusBarCntr Container
				//
                _pnlStatusBarCntr.BackColor = Color.White;
                _pnlStatusBarCntr.Location = new System.Drawing.Point(90, 0);
				_pnlStatusBarCntr.Size = new System.Drawing.Size(500, 45);

				//
				// _pnlQuicksetCntr Container
				//
				_pnlQuicksetCntr.BackColor = Color.White;
				_pnlQuicksetCntr.Location = new System.Drawing.Point(550, 435);
				_pnlQuicksetCntr.Size = new System.Drawing.Size(90, 45);

				//
				// _pnlClientViewCntr Container
				//
				_pnlClientViewCntr.BackColor = Color.White;
				_pnlClientViewCntr.Location = new System.Drawing.Point(0, 45);
				_pnlClientViewCntr.Size = new System.Drawing.Size(640, 390);

				//
				// _pnlSystemCntr Container
				//
                _pnlSystemCntr.BackColor = Color.White;
                _pnlSystemCntr.Location = new System.Drawing.Point(0, 45);
				_pnlSystemCntr.Size = new System.Drawing.Size(640, 390);
				_pnlSystemCntr.Visible = false;
                _pnlSystemCntr.Enabled = false;

				//
				// _pnlDialogCntr Container
				//
				_pnlDialogCntr.Size = new System.Drawing.Size(640, 390);
				_pnlDialogCntr.Location = new System.Drawing.Point(0, 45);
                _pnlDialogCntr.BackColor = Color.Silver;
                _pnlDialogCntr.Visible = false;
                _pnlDialogCntr.Enabled = false;
				//
				// MainFrame
				//
				BackColor = Color.White;
				ClientSize = new System.Drawing.Size(640, 480);
                    ControlBox = false;
					Controls.Add(_pnlSystemCntr);
					Controls.Add(_pnlClientViewCntr);
					Controls.Add(_pnlStatusBarCntr);
					Controls.Add(_pnlStartPanelCntr);
					Controls.Add(_pnlTaskbarCntr);
					Controls.Add(_pnlQuicksetCntr);
					Controls.Add(_pnlDialogCntr);
				FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
				Text = "TAF";
				Load += new System.EventHandler(MainFrame_Load);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException( this, "InitializeComponent", e );
			}
		}
		#endregion
        /// <summary>
        /// Start Taf
        /// </summary>
        internal void Start()
        {
            // Application.Run shows the form and blocks in the message loop until the form closes
            // or Application.Exit is called.
            try
            {
                Application.Run(this);
            }
            catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "Start", e);
			}
        }

		/// <summary>
		/// Prepare the application for shut down.
		/// </summary>
		internal void ShutDown()
		{
			try
			{
                NetTrace.Write("[Taf] MainFrame ShutDown() ....\n");
                // _closed is set before Close, because Close raises OnClosing, which would
                // otherwise call ShutDown again. TafMaster items are closed first, while the form
                // still exists.
                if (! _closed)
                {
                    if (_runtimeEnvironment.RuntimeEngine.TafMaster != null)
				        _runtimeEnvironment.RuntimeEngine.TafMaster.CloseAllItems();
                    _closed = true;
      		        Close();
                    try
                    {
                        Dispose(true);
                    }
                    catch(ObjectDisposedException e)
                    {
                        NetTrace.Write("[Taf] MainFrame this.Dispose failed: '{0}'\n", e.ObjectName);
                    }
                }

                // The close above will trigger a call to RuntimeEnvironment.Dispose(), which can come back to this method again if TAF is shutdown ok.
                // All controls are disposed at this point.
                Application.Exit();

                NetTrace.Write("[Taf] MainFrame ShutDown() done\n");
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "ShutDown", e);
			}
		}

		/// <summary>
		/// Tell the runtimeenvironment to start.
		/// </summary>
		private void StartRuntime()
		{
			try
			{
                // A start-up image is loaded only if none is set yet. When one loads, the client
                // panel is moved to the top edge, sized to the image height and raised, covering
                // the top row until STARTUPREADY restores the normal geometry.
                if (_pnlClientViewCntr.Image == null)
                {
                    _pnlClientViewCntr.Image =
                        (Image) _runtimeEnvironment.RuntimeEngine.TafComponentManager.ResourceManager.GetObject(
                                    _runtimeEnvironment.RuntimeEngine.TafComponentManager.StartupImagePath);

                    if (_pnlClientViewCntr.Image != null)
                    {
                        _pnlClientViewCntr.Top = 0;
                        _pnlClientViewCntr.Height = _pnlClientViewCntr.Image.Height;
                        _pnlClientViewCntr.BringToFront();
                    }
                }
				// DoEvents lets the image paint before the synchronization calls below.
				BringToFront();
				Application.DoEvents();

				// Synchronize that the warm startimage is up
				TafSync.SynchronizeResponsible4GUI();
				// Synchronize the starting of the Runtime
				TafSync.SynchronizeStarted();

				// Start runtime
				if (!_runtimeEnvironment.Start())
				{
					// A false return from Start means the runtime did not come up; the user is
					// told and the application is shut down.
					MessageBox.Show("Couldn't start the TAF runtime environment!", "TAF");
					ShutDown();
				}

                // TickCount is milliseconds since system start, so the value shows how long after
                // boot the start-up finished.
                NetTrace.Write("[Taf] Ready with start-up [{0} ms]\n", Environment.TickCount);
			}
            catch (Exception e)
            {
                // On Windows CE, an exception during a warm start is logged and followed by a 500
                // ms pause and TPU.Reset before reporting.
                if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    if (DclBase.WarmStart)
                    {
                        NetTrace.Write("[Taf] MainFrame.StartRuntime - Unhandled exception during warmstart: {0}\n", e.ToString());
                        System.Threading.Thread.Sleep(500);
                        TPU.Reset();
                    }
                    ExceptionHelp.GenerateException(this, "StartRuntime", e);
                }
                else
                {
                    // On other platforms, only the TafMasterEventHandlerNull reason shows the
                    // localized message box; any other exception goes to HandleException.
                    if (e is InternalException && ((InternalException)e).Reason == InternalException.ProblemReason.TafMasterEventHandlerNull)
                    {
                        ExceptionHelp.TraceHandledSystemExceptions(this, "StartRuntime", e);
                        global::System.Resources.ResourceManager generalManager = TafApp.ResourceManager;
                        String message = generalManager.GetString("COMMON_TXT_VCNOCONNECTIONRESTARTMSG");
                        String label = generalManager.GetString("COMMON_TXT_VCNOCONNECTIONMSG");
                        MessageBox.Show(message, label, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    }
                    else
                        ExceptionHelp.HandleException(this, "StartRuntime", e);
                }
			}
		}

		private void MainFrame_Load(object sender, System.EventArgs e)
		{
		    // BeginInvoke queues StartRuntime on the UI thread so it runs after Load returns and
		    // the form can be shown first.
		    BeginInvoke(new DelegateVoid(StartRuntime));
		}

		protected override void OnActivated(EventArgs e)
		{
			try
			{
                // Re-enables the form flag, then closes any open TafForms, then lets the base
                // raise Activated, and finally re-evaluates the close button.
                _enabled = true;
                TafReflector.CloseAnyTafForms();

				base.OnActivated(e);
				Activate_TafCloseButton(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OnActivated", ex);
			}
		}
 
        protected override void OnDeactivate(EventArgs e)
        {
            // Only the flag is cleared; the close button keeps its state until something
            // re-evaluates or deactivates it.
            _enabled = false;
            base.OnDeactivate(e);
        }
        private void ActivateTaskbar(bool value)
        {
            try
            {
                // Only TaskBarButton controls placed directly in the taskbar panel are switched;
                // other children are skipped.
                foreach(Control control in _pnlTaskbarCntr.Controls)
                {
                    TaskBarButton button = control as TaskBarButton;
                    if(button != null)
                        button.Active = value;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "ActivateTaskbar", ex);
            }
        }

		/// <summary>
		/// Call method to call the event OnActivated and ActivateTafCloseButton methods.
		/// </summary>
		public void PerformActivate()
		{
			try
			{
				// Runs the same path as a real activation, including closing any TafForms.
				OnActivated(EventArgs.Empty);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "PerformActivate", ex);
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			try
			{
                NetTrace.Write("[Taf] MainFrame OnClosing ....\n");
                // Routes a normal window close through ShutDown; the close itself is never
                // cancelled.
                if (! _closed)
				    ShutDown();
                NetTrace.Write("[Taf] MainFrame OnClosing done\n");
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnClosing", ex);
            }
        }

		/// <summary>
		/// Methid for recive system messages.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="message">Informaton about the message.</param>
		private void CloseApplication(object sender, TafReflectionMessage message)
		{
			try
			{
			    // Only this exact category and message text trigger a shutdown; anything else
			    // delivered here is ignored.
			    if (message.Category == "TAF" && message.Message == "ShutDownTafNow!!!")
					ShutDown();
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CloseApplication", ex);
			}
		}
        private void ReflectorMessage(object sender, TafReflectionMessage message)
        {
            try
            {
                // The message text "True" deactivates the taskbar buttons; any other text
                // activates them.
                if (message.Category == MainFrame.FormNotifyCategory                            )
                {
                    bool value = true;
                    if (message.Message == "True") value = false;
                    ActivateTaskbar(value);
                }
                else if (message.Category == "RESTART")
                {
                    // Expects the client panel to hold an image; it is disposed and replaced by
                    // the warm-start image, and the panel is stretched to the top and raised as
                    // during start-up.
                    _pnlClientViewCntr.Top = 0;
                    _pnlClientViewCntr.Image.Dispose();
                    _pnlClientViewCntr.Image = null;
                    _pnlClientViewCntr.Image =
                        (Image)_runtimeEnvironment.RuntimeEngine.TafComponentManager.ResourceManager.GetObject(
                        _runtimeEnvironment.RuntimeEngine.TafComponentManager.WarmStartImagePath);
                    if (_pnlClientViewCntr.Image != null)
                    {
                        _pnlClientViewCntr.Height = _pnlClientViewCntr.Image.Height;
                        _pnlClientViewCntr.BringToFront();
                    }
                }
                else if (message.Category == "STARTUPREADY")
                {
                    // Puts the client panel back to its layout geometry, undoing the start-up
                    // stretch. The stored background file is then reapplied; if none was stored,
                    // ImageFile falls back to the resource background.
                    _pnlClientViewCntr.Location = new Point(0, 45);
                    _pnlClientViewCntr.Size = new Size(640, 390);
                    ImageFile = _backgroundImageFilename;

                    // Succesful startup!
                    KtpClearStartupFailCount();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "ReflectorMessage", ex);
            }
        }

        /// <summary>
        /// After the active item closes, the new active item is stored on the runtime environment.
        /// If the client panel is then empty, the button is disabled. This path only runs from the
        /// button's own Click, so _btnClose is non-null here.
        /// </summary>
        private void _btnClose_Click(object sender, EventArgs e)
        {
            try
            {
                // Close the active ViewItemm calling the ITafMaster and
				// afterwards update the statusbar of the ClientContainter.
				ITafMaster tafMaster = _runtimeEnvironment.RuntimeEngine.TafMaster;
				if (tafMaster != null)
				{
					tafMaster.CloseActiveViewItem();

					// The current item has been deactivated and a new activated. 
					// Therefore update the RuntimEnvironment property.
					RuntimeEnvironment._activeTac = (Control)tafMaster.GetActiveItem();

                    // Closing last item. Deactivate the close button. 
                    // However this shall not be done if the 
                    // container is never closed, i.e. disallow close
                    // of the start-up alive image.
                    if (_pnlClientViewCntr.Controls.Count == 0)
                        _btnClose.Enabled = false;
				}

                // Forces a collection after an item is closed, on every click, whether or not a
                // TafMaster exists.
                GC.Collect();
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_btnClose_Click", ex);
            } 
        }

		/// <summary>
		/// Method to be called when TafPanel gets new active.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Information about the controlactivation.</param>
		private void Activate_TafCloseButton (object sender, System.EventArgs e)
		{
			try
			{
                // With no client content the button state is left alone, and because this returns
                // before the CloseButton property is read, the button is not created here.
                if (_pnlClientViewCntr.Controls.Count == 0)
                    return;
                bool bAllow = AllowActiveCloseButton;
                CloseButton.Enabled = bAllow;
            }
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Activate_TafCloseButton", ex);
			}
		}

        private void _createCloseButton()
        {
			try
			{  
				// Created disabled in the top-right 50x45 slot left free by the status bar. It
				// becomes enabled only through Activate_TafCloseButton.
				_btnClose = new CloseButton(RuntimeEnvironment.RuntimeEngine.TafComponentManager.ResourceManager);
				_btnClose.Location = new Point(590,0);
				_btnClose.Size = new Size(50,45);
				_btnClose.Click += new EventHandler(_btnClose_Click);
				_btnClose.Enabled = false;

                Controls.Add(_btnClose);
            }
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "_createCloseButton", ex);
			}
        }
		/// <summary>
		/// Method to be called when TafPanel gets new inactice.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Information about the controlactivation.</param>
		private void Deactivate_TafCloseButton(object sender, System.EventArgs e)
		{
			try
			{
                // Reading the property creates the button if needed, so deactivation also adds it
                // to the form.
                CloseButton.Enabled = false;
            }
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Deactivate_TafCloseButton", ex);
			}
		}

		private void Hide_TafCloseButton(object sender, System.EventArgs e)
		{
			try
			{
                CloseButton.Visible = false;
            }
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Hide_TafCloseButton", ex);
			}
		}

		private void Show_TafCloseButton(object sender, System.EventArgs e)
		{
			try
			{
                CloseButton.Visible = true;
            }
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Show_TafCloseButton", ex);
			}
		}
        /// <summary>
        /// TafForm background image bitmap.
        /// </summary>
        public String ImageFile
        {
            // The name is stored before loading, so a file that fails to load is still remembered.
            // A non-empty name is loaded from disk as a Bitmap; null or empty loads the background
            // image from resources. Unlike the other members, failures are thrown as a
            // GeneralException naming the file.
            set
            {
                try
                {
                    _backgroundImageFilename = value;
                    if (!String.IsNullOrEmpty(value))
                    {
                        Image image = new Bitmap(value);
                        _pnlClientViewCntr.Image = image;
                    }
                    else
                        _pnlClientViewCntr.Image =
                            (Image)_runtimeEnvironment.RuntimeEngine.TafComponentManager.ResourceManager.GetObject(
                            _runtimeEnvironment.RuntimeEngine.TafComponentManager.BackgroundImagePath);
                }
                catch (Exception exp)
                {
                    throw new GeneralException(exp, "ImageFile", this.GetType().ToString(), String.Format("File {0} could not be loaded as System.Drawing.Bitmap", value));
                }
            }
        }
		#region IPendingEventHandlerObjects Members

		void IPendingEventHandlerObjects.AddPendingObject(object obj)
		{
			// The list is created on first add. Duplicates are kept, so Remove takes out only the
			// first matching entry.
			lock ( _lockPendingObjects )
			{
				if (_pendingObjects == null)
				{
					_pendingObjects = new ArrayList();
				}
				_pendingObjects.Add(obj);
			}
		}

		void IPendingEventHandlerObjects.RemovePendingObject(object obj)
		{
			lock ( _lockPendingObjects )
			{
				// Removing before anything was added is ignored.
				if(_pendingObjects != null)
				{
					_pendingObjects.Remove(obj);
				}
			}
		}

		#endregion


        /// <summary>
        /// Called only from the STARTUPREADY branch; the returned byte is not checked.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("KetopAPI.dll")]
        private static extern byte KtpClearStartupFailCount();
        /// <summary>
        /// Matches StartRuntime's signature so MainFrame_Load can pass it to BeginInvoke.
        /// </summary>
        private delegate void DelegateVoid();
	}
}
#pragma warning restore 1591
