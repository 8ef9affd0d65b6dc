/*
 * Provides the teach pendant framework's site services and its process entry point. SiteServices
 * forwards each site, view, dialog, launch and production-screen call to the master or the
 * component manager it was built with. It wraps most calls in a try/catch that reports the error
 * and returns a neutral result such as false, null or an empty string. One suspension flag gates
 * both ways of launching a control. Window-level requests reach the shared main frame through
 * TafApp.MainFrame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Runtime;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Production;


namespace DRAVEVIO.Robotics.WinCore.TPAppFwk
{
    /// <summary>
    /// One instance implements every site interface, so callers cast it to whichever interface they
    /// need, and each explicit member has its own name for error reports.
    /// </summary>
    internal sealed class SiteServices:
        ITafSite,
        ITafTPAppControlInfoSite,
        ITafTPViewSite,
        ITafTPDialogSite,
        ITafVCSite,
        ITafMisc,
        ITpsViewLaunchServices,
        ITafUIEnableStates,
        IProdScrLaunchServices,
        IProdScrAttentionServices
    {
        private readonly ITafMaster _itfTafMaster;
        /// <summary>
        /// The `as` casts leave these two fields null when the master does not implement the
        /// production-screen interfaces, and the production-screen members below test for that null
        /// first.
        /// </summary>
        private readonly ITafProdScr _itfTafProdScr;
        private readonly ITafProdScrAttention _itfTafProdScrAttention;
        private readonly ITafComponentManager _itfComponentManager;
        /// <summary>
        /// Read by both LaunchTPAppControl and LaunchViewEx, so setting it through
        /// ITafSite.SuspendTPAppControlLaunch blocks generic launches and standard-view launches
        /// alike.
        /// </summary>
        private bool _suspendTPAppControlLaunch;


        public SiteServices( ITafMaster master, ITafComponentManager compMan )
        {
            _itfTafMaster = master;
            _itfTafProdScr = master as ITafProdScr;
            _itfTafProdScrAttention = master as ITafProdScrAttention;
            // The component manager may be null; GetTacLaunchInfo checks for this, while the
            // control panel and search path members rely on their catch blocks.
            _itfComponentManager = compMan;

            // Launching starts enabled, so the first launch succeeds unless a caller suspends it.
            _suspendTPAppControlLaunch = false;
        }


        /// <summary>
        /// Closes all items before the main frame shuts down, so items are released while their
        /// host frame still exists.
        /// </summary>
        private void ShutDown()
        {
            try
            {
                _itfTafMaster.CloseAllItems();
                TafApp.MainFrame.ShutDown();
            }
            catch( Exception ex )
            {
                // Errors go to ExceptionHelp.GenerateException, tagged with the member name,
                // instead of being thrown back to the caller.
                ExceptionHelp.GenerateException( this, "ShutDown", ex );
            }
        }


        #region ITafSite Members

            /// <summary>
            /// Returns null when there is no component manager or the lookup throws, and
            /// LaunchViewEx treats that null as a reason to build its own launch info.
            /// </summary>
            TacLaunchInfo ITafSite.GetTacLaunchInfo( string assemblyName, string controlType )
            {
                TacLaunchInfo launchInfo = null;

                try
                {
                    if( _itfComponentManager != null )
                    {
                        launchInfo = _itfComponentManager.GetTacLaunchInfo( assemblyName, controlType );
                    }
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafSite.GetTacLaunchInfo", ex );
                }

                return launchInfo;
            }
        
            bool ITafSite.LaunchTPAppControl( ref TacLaunchInfo launchInfo, out TacContainerContext containerContext )
            {
                try
                {
                    // While launching is suspended, control drops past the try block and the
                    // caller gets false with a default context, the same result as when CreateItem
                    // throws.
                    if( !_suspendTPAppControlLaunch )
                    {
                        return _itfTafMaster.CreateItem( ref launchInfo, out containerContext );
                    }
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafSite.LaunchTPAppControl", ex );
                }
                // The out parameter must be assigned on every path that does not return from
                // inside the try, so an empty context is supplied here.
                containerContext = new TacContainerContext();
                return false;
            }
        
            void ITafSite.CloseTPAppControl( ref TacContainerContext containerContext )
            {
                try
                {
                    // A full garbage collection is forced before the close; the same call comes
                    // before every close path in this class and before creating system items.
                    GC.Collect();
                    _itfTafMaster.CloseItem( ref containerContext );
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafSite.CloseTPAppControl", ex );
                }
            }
        
            bool ITafSite.SuspendTPAppControlLaunch {
                set { _suspendTPAppControlLaunch = value; }
                get { return _suspendTPAppControlLaunch; }
            }
        
            bool ITafSite.GetContainerContext( object item, out TacContainerContext containerContext )
            {
                try
                {
                    containerContext = _itfTafMaster.GetContainerContextForItem( item );
                    // The master signals that the item has no container by a zero descriptor,
                    // which is reported as false even though containerContext is still filled in.
                    if( containerContext.Descriptor.ToInt32() == 0 )
                    {
                        return false;
                    }
                    return true;
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafSite.GetContainerContext", ex );
                }
                // Reached only after an exception, since both branches of the try return.
                containerContext = new TacContainerContext();
                return false;
            }

            void ITafSite.CloseItemsEx()
            {
                try
                {
                    GC.Collect();
                    _itfTafMaster.CloseAllItemsEx();
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafSite.CloseItemsEx", ex );
                }
            }
        
            void ITafSite.StartSysItems()
            {
                try
                {
                    GC.Collect();
                    if( !_itfTafMaster.CreateSystemItems() )
                    {
                        // Creating system items can partly fail, and the user is told to check the
                        // configuration instead of being shown an exception.
                        MessageBox.Show( "Couldn't create all configured system items!\nPlease check the configuration of the application.", "TAF" );
                    }
                    // The main frame is brought to the front whether or not every system item was
                    // created.
                    TafApp.MainFrame.BringToFront();
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafSite.StartSysItems", ex );
                }
            }
        
            /// <summary>
            /// Returns false when no item is active, when the active Rapid view has a
            /// TpsCtrlChangeInstruction child window, or on error. It returns true for the
            /// production window or Rapid view, and otherwise compares the item's string with
            /// application.
            /// </summary>
            bool ITafSite.IsCurrentApp_A_TestApp( string application )
            {
                bool isTestApp = false;
                try
                {
                    object activeItem = _itfTafMaster.GetActiveItem();
                    if( activeItem != null )
                    {
                        // The child-window check runs before the name switch, so a Rapid view
                        // showing a TpsCtrlChangeInstruction child returns false even though its
                        // name is on the list below.
                        if( activeItem is TpsViewRapid )
                        {
                            TpsViewRapid tpsViewRapid = activeItem as TpsViewRapid;
                            IEnumerable<object> childWins = tpsViewRapid.GetChildWindows();
                            foreach( object childWin in childWins )
                            {
                                string typeString = childWin.GetType().Name;
                                // The match uses the short type name from GetType().Name, not the
                                // namespace-qualified name.
                                if( typeString.Equals( "TpsCtrlChangeInstruction" ) )
                                {
                                    return false;
                                }
                            }
                        }
                        // activeItem.ToString() is compared with namespace-qualified type names,
                        // so this check depends on the string each item returns.
                        string typeName = activeItem.ToString();
                        if( typeName.Length > 0 )
                        {
                            switch( typeName )
                            {
                                case "DRAVEVIO.Robotics.Tps.Production.TpsViewProductionWnd":
                                case "DRAVEVIO.Robotics.Tps.Controls.TpsViewRapid":
                                    return true;
                            }
                            // For example, application
                            // "DRAVEVIO.Robotics.Tps.Views.TpsViewJogging" gives true only when
                            // the active item's string is exactly that text.
                            isTestApp = ( typeName == application );
                        }
                    }
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafSite.IsCurrentApp_A_TestApp", ex );
                }
                return isTestApp;
            }
        #endregion

        #region ITafTPAppControlInfoSite Members

            bool ITafTPAppControlInfoSite.GetControlPanelTypes( out TacControlPanelInfos infos )
            {
                infos = null;

                try
                {
                    // If reading the property throws, the catch leaves infos null.
                    infos = _itfComponentManager.ControlPanelInfos;
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafTPAppControlInfoSite.GetControlPanelTypes", ex );
                }
                return true;
            }
        
            bool ITafTPAppControlInfoSite.GetStartPanelTypes( out TacStartPanelInfos infos )
            {
                infos = null;

                try
                {
                    // If reading the property throws, the catch leaves infos null.
                    infos = _itfComponentManager.StartPanelInfos;
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafTPAppControlInfoSite.GetStartPanelTypes", ex );
                }
                return true;
            }
        #endregion

        #region ITafTPViewSite Members

            bool ITafTPViewSite.GoBack()
            {
                try
                {
                    // Going back closes the active view item, and the master's result is passed
                    // through to the caller.
                    return _itfTafMaster.CloseActiveViewItem();
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafTPViewSite.GoBack", ex );
                }
                return false;
            }
        
            /// <summary>
            /// This member and the child-control members that follow pass the caller's context by
            /// ref straight to the master and return false only when the master throws.
            /// </summary>
            bool ITafTPViewSite.AddChildControl( ref TacContainerContext parentContainerContext, Control childControl )
            {
                try
                {
                    return _itfTafMaster.AddChildItem( ref parentContainerContext, childControl );
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafTPViewSite.AddChildControl", ex );
                }
                return false;
            }
        
            bool ITafTPViewSite.CloseChildControl( ref TacContainerContext parentContainerContext, Control childControl )
            {
                try
                {
                    GC.Collect();
                    // The master's own result is returned; false from here can mean either a
                    // refusal or a caught exception.
                    return _itfTafMaster.CloseChildItem( ref parentContainerContext, childControl );
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafTPViewSite.CloseChildControl", ex );
                }
                return false;
            }
        
            bool ITafTPViewSite.AddSystemChildControl( ref TacContainerContext parentContainerContext, Control systemChildControl )
            {
                try
                {
                    return _itfTafMaster.AddSystemChildItem( ref parentContainerContext, systemChildControl );
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafTPViewSite.AddSystemChildControl", ex );
                }
                return false;
            }
        
            bool ITafTPViewSite.CloseSystemChildControl( ref  TacContainerContext parentContainerContext, Control systemChildControl )
            {
                try
                {
                    GC.Collect();
                    return _itfTafMaster.CloseSystemChildItem( ref parentContainerContext, systemChildControl );
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafTPViewSite.CloseSystemChildControl", ex );
                }
                return false;
            }
        
            string ITafTPViewSite.GetTaskBarButtonText( ref TacContainerContext parentContainerContext )
            {
                try
                {
                    // On failure the caller gets String.Empty, never null.
                    return _itfTafMaster.GetTaskBarButtonText( ref parentContainerContext );
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafTPViewSite.GetTaskBarButtonText", ex );
                }
                return String.Empty;
            }
        
            bool ITafTPViewSite.SetTaskBarButtonText( ref TacContainerContext parentContainerContext, string text )
            {
                try
                {
                    return _itfTafMaster.SetTaskBarButtonText( ref parentContainerContext, text );
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafTPViewSite.SetTaskBarButtonText", ex );
                }
                return false;
            }
        
            void ITafTPViewSite.UpdateCloseButton( Control item, bool value )
            {
                try
                {
                    _itfTafMaster.UpdateCloseButton( item, value );
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafTPViewSite.UpdateCloseButton", ex );
                }
            }
        #endregion

        #region ITafTPDialogSite Members

            bool ITafTPDialogSite.SystemDialogOpen {
                // Read straight from the master without a try/catch, so any exception from the
                // master reaches the caller.
                get { return _itfTafMaster.IsSystemDialogOpen; }
            }
        
            bool ITafTPDialogSite.OpenDialog( ref TacContainerContext parentContainerContext, Control dialogControl,
                out TacDialogStatus status )
            {
                bool isOpen = false;
                // Cancel is the status the caller sees when the control is rejected or opening
                // throws.
                status = TacDialogStatus.Cancel;
                try
                {
                    // Only controls implementing ITacDialog are opened; the `is` test is already
                    // false for null.
                    if( dialogControl != null && dialogControl is ITacDialog )
                    {
                        isOpen = _itfTafMaster.AddSystemDialog( ref parentContainerContext, dialogControl, out status );

                        if( isOpen )
                        {
                            // After a dialog opens, other framework forms and the status popup are
                            // closed so that nothing stays on top of it.
                            TafReflector.CloseAnyTafForms();
                            TafReflector.CloseTpsViewStatus(); // close the popup if any
                        }
                    }
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafTPDialogSite.OpenDialog", ex );
                }
                return isOpen;
            }
        
            /// <summary>
            /// Closes only ITacDialog controls and gives the dialog's result object; for any other
            /// control it returns false with a null result.
            /// </summary>
            bool ITafTPDialogSite.CloseDialog( ref TacContainerContext parentContainerContext,
                Control dialogControl, out object dialogResultObject )
            {
                dialogResultObject = null;
                bool status = false;
                try
                {
                    if( dialogControl != null && dialogControl is ITacDialog )
                    {
                        status = _itfTafMaster.CloseSystemDialog( dialogControl, out dialogResultObject );
                    }
                    else
                    {
                        dialogResultObject = null;
                    }
                }
                catch( Exception ex )
                {
                    ExceptionHelp.GenerateException( this, "ITafTPDialogSite.CloseDialog", ex );
                }
                return status;
            }
        #endregion

        #region ITafMisc Members

        void ITafMisc.SetNewBackgroundImage( string imgFile )
        {
            // Does nothing when the main frame has not been created.
            MainFrame mframe = TafApp.MainFrame;
            if( mframe != null )
            {
                mframe.ImageFile = imgFile;
            }
        }
        #endregion

        #region ITafVCSite Members

        void ITafVCSite.SetOptionSearchPaths( System.Collections.ArrayList arrList )
        {
            try
            {
                // The component manager is asked to act as ITafVCSite; the call then goes through
                // that cast reference.
                ITafVCSite itfVCSite = _itfComponentManager as ITafVCSite;
                itfVCSite.SetOptionSearchPaths( arrList );
            }
            catch( Exception ex )
            {
                ExceptionHelp.GenerateException( this, "ITafVCSite.SetOptionSearchPaths", ex );
            }
        }

        #endregion
        #region ITpsViewLaunchServices Members
        
        void ITpsViewLaunchServices.CloseView( object cookie )
        {
            try
            {
                // The cookie is the boxed context that LaunchViewEx hands out, so unboxing it here
                // recovers the value to close.
                TacContainerContext tacContext = (TacContainerContext)cookie;
                GC.Collect();
                _itfTafMaster.CloseItem( ref tacContext );
                
            }
            catch( GeneralException e )
            {
                // Unlike most members, the launch and close services only trace exceptions instead
                // of passing them to GenerateException.
                ExceptionHelp.TraceHandledSystemExceptions( this, "ITpsViewLaunchServices.CloseView", e );
            }
            catch( Exception ex )
            {
                ExceptionHelp.TraceHandledSystemExceptions( this, "ITpsViewLaunchServices.CloseView", ex );
            }
        }

        bool ITpsViewLaunchServices.LaunchView( string assemblyName, string controlType, object initData, bool createNewInstance, out object cookie )
        {
            cookie = null;
            
            try
            {
                // The out cookie is set to null before the call, so it stays null when
                // LaunchViewEx throws.
                return LaunchViewEx( assemblyName, controlType, initData, createNewInstance, out cookie );
            }
            catch( GeneralException e )
            {
                ExceptionHelp.TraceHandledSystemExceptions( this, "ITpsViewLaunchServices.LaunchView", e );
                return false;
            }
            catch( Exception ex )
            {
                ExceptionHelp.TraceHandledSystemExceptions( this, "ITpsViewLaunchServices.LaunchView", ex );
                return false;
            }
        }

        /// <summary>
        /// Maps each standard view to a fixed assembly and type. Only the Rapid view receives
        /// initData; the others are launched with null, and an unlisted view returns false.
        /// </summary>
        bool ITpsViewLaunchServices.LaunchView( FpStandardView view, object initData, bool createNewInstance, out object cookie )
        {
            cookie = null;
            
            try
            {
                switch( view )
                {
                case FpStandardView.BackupRestore:
                    return LaunchViewEx( "TpsViewBackupAndRestore.dll", "DRAVEVIO.Robotics.Tps.Views.TpsViewBackupAndRestore", null, createNewInstance, out cookie );
                case FpStandardView.Jogging:
                    return LaunchViewEx( "TpsViewJogging.dll", "DRAVEVIO.Robotics.Tps.Controls.TpsViewJogging", null, createNewInstance, out cookie );
                case FpStandardView.RapidData:
                    return LaunchViewEx( "TpsViewRapidData.dll", "DRAVEVIO.Robotics.Tps.Views.TpsViewRapidData", null, createNewInstance, out cookie );
                case FpStandardView.Rapid:
                    return LaunchViewEx( "TpsViewRapid.dll", "DRAVEVIO.Robotics.Tps.Controls.TpsViewRapid", initData, createNewInstance, out cookie );
                case FpStandardView.Auth:
                    return LaunchViewEx( "TpsViewUAS.dll", "DRAVEVIO.Robotics.Tps.Views.TpsViewUAS", null, createNewInstance, out cookie );
                default:
                    return false;
                }
            }
            catch( GeneralException e )
            {
                ExceptionHelp.TraceHandledSystemExceptions( this, "ITpsViewLaunchServices.LaunchView", e );
                return false;
            }
            catch( Exception ex )
            {
                ExceptionHelp.TraceHandledSystemExceptions( this, "ITpsViewLaunchServices.LaunchView", ex );
                return false;
            }
        }
        #endregion
        
        #region Private methods

        /// <summary>
        /// Gets registered launch info or builds minimal info from the two names, sets the instance
        /// and init-data options, then creates the item. On success it returns the context boxed as
        /// the cookie.
        /// </summary>
        private bool LaunchViewEx(string assemblyName, string controlType, object initData, bool createNewInstance, out object cookie)
        {
            TacLaunchInfo launchInfo = null;
            cookie = null;
            TacContainerContext containerContext;
            
            try
            {
                // The call goes through this object's own ITafSite member, so the null component
                // manager check and the error reporting apply here too.
                launchInfo = ((ITafSite)this).GetTacLaunchInfo( assemblyName, controlType );
                if( launchInfo == null )
                {
                    // An unregistered control can still be launched from its assembly and type
                    // name alone.
                    launchInfo = new TacLaunchInfo();
                    launchInfo.AssemblyName = assemblyName;
                    launchInfo.ControlType = controlType;
                }
                
                // These two options are written onto the launch info obtained above, so they
                // override any value it came with.
                launchInfo.CreateNewInstance = createNewInstance;
                launchInfo.InitData = initData;
            
                // CreateItem is called directly rather than through LaunchTPAppControl, so the
                // suspension flag is tested here as well, and a suspended launch returns false
                // with a null cookie.
                if( !_suspendTPAppControlLaunch && _itfTafMaster.CreateItem( ref launchInfo, out containerContext ) )
                {
                    // The struct context is boxed into the object cookie that CloseView later
                    // unboxes.
                    cookie = containerContext;
                    return true;
                }
            }
            catch( GeneralException e )
            {
                ExceptionHelp.TraceHandledSystemExceptions( this, "LaunchViewEx", e );
                return false;
            }
            catch( Exception ex )
            {
                ExceptionHelp.TraceHandledSystemExceptions( this, "LaunchViewEx", ex );
                return false;
            }
            return false;
        }
        
        #endregion
        
        #region ITafUIEnableStates Members

        void ITafUIEnableStates.SetEnabledStates( Control caller, EnableStates eState )
        {
            MainFrame mframe = TafApp.MainFrame;
            if( mframe != null )
            {
                // The caller control and requested state go to the main frame, and the call is
                // skipped when no frame exists.
                mframe.Enable( caller, eState );
            }
        }

        #endregion
        #region IProdScrLaunchServices Members

                void IProdScrLaunchServices.RegisterProdScr( object prodScreen )
        {
            // Every production-screen launch member gives a neutral result (nothing, false or a
            // null cookie) when the master does not implement ITafProdScr.
            if( _itfTafProdScr == null )
            {
                return;
            }
            _itfTafProdScr.RegisterProdScr( prodScreen );
        }

        bool IProdScrLaunchServices.ActivateApplication( string assembly, string type )
        {
            if( _itfTafProdScr == null )
            {
                return false;
            }
            return _itfTafProdScr.ActivateApplication( assembly, type );
        }

        bool IProdScrLaunchServices.RegisterApp( object ctrl, string assembly, string type, out object cookie )
        {
            if( _itfTafProdScr == null )
            {
                cookie = null;
                return false;
            }
            return _itfTafProdScr.RegisterApp( ctrl, assembly, type, out cookie );
        }

        bool IProdScrLaunchServices.UnregisterApp( object cookie )
        {
            if( _itfTafProdScr == null )
            {
                return false;
            }
            return _itfTafProdScr.UnregisterApp( cookie );
        }

        bool IProdScrLaunchServices.IsAppRunning( string assembly, string type )
        {
            if( _itfTafProdScr == null )
            {
                return false;
            }
            return _itfTafProdScr.IsAppRunning( assembly, type );
        }

        #endregion
        #region IProdScrAttentionServices Members

        bool IProdScrAttentionServices.IsActiveApplication( object application )
        {
            if( _itfTafMaster == null )
            {
                return false;
            }
            // This is a reference comparison between the master's active item and the given
            // object.
            return _itfTafMaster.GetActiveItem() == application;
        }

        bool IProdScrAttentionServices.ActivateBlink()
        {
            // The blink and production-screen activation members each return false when the master
            // does not implement ITafProdScrAttention.
            if( _itfTafProdScrAttention == null )
            {
                return false;
            }

            return _itfTafProdScrAttention.ActivateBlink();
        }

        bool IProdScrAttentionServices.DeactivateBlink()
        {
            if( _itfTafProdScrAttention == null )
            {
                return false;
            }

            return _itfTafProdScrAttention.DeactivateBlink();
        }

        bool IProdScrAttentionServices.ActivateProdScr()
        {
            if( _itfTafProdScrAttention == null )
            {
                return false;
            }

            return _itfTafProdScrAttention.ActivateProdScr();
        }

        bool IProdScrAttentionServices.DeactivateProdScr()
        {
            if( _itfTafProdScrAttention == null )
            {
                return false;
            }

            return _itfTafProdScrAttention.DeactivateProdScr();
        }

        #endregion
    }
}
