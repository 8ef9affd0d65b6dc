using System;
using System.Collections;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.WinCore.TPAppFwk;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime
{
    /// <summary>
    /// Handles a message of the reflector.
    /// </summary>
    public delegate void TafReflectorEventHandler(object sender, TafReflectionMessage message);

    /// <summary>
    /// A message of the reflector: its category, its text and its data.
    /// </summary>
    public class TafReflectionMessage
    {
        #region Construction

        /// <summary>
        /// Creates a message of a category.
        /// </summary>
        public TafReflectionMessage(string category, string message)
        {
            Category = category;
            Message = message;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the category of the message.
        /// </summary>
        public string Category { get; private set; }

        /// <summary>
        /// Gets the text of the message.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Gets/sets the data of the message.
        /// </summary>
        public object Data { get; set; }

        #endregion
    }

    /// <summary>
    /// The handlers of one event of the reflector, each with its owner.
    /// </summary>
    public class TafReflectorHandlerList<THandler> where THandler : class
    {
        #region Members

        private readonly ArrayList _entries = new ArrayList();

        #endregion

        #region Methods

        /// <summary>
        /// Adds the handler of an owner.
        /// </summary>
        public void Add(object owner, THandler handler)
        {
            try
            {
                lock (_entries)
                {
                    _entries.Add(new DictionaryEntry(owner, handler));
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Add", ex);
            }
        }

        /// <summary>
        /// Removes the handler of an owner.
        /// </summary>
        public void Remove(object owner, THandler handler)
        {
            try
            {
                lock (_entries)
                {
                    for (int i = _entries.Count - 1; i >= 0; i--)
                    {
                        DictionaryEntry entry = (DictionaryEntry)_entries[i];
                        if (Equals(entry.Key, owner) && Equals(entry.Value, handler))
                        {
                            _entries.RemoveAt(i);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Remove", ex);
            }
        }

        /// <summary>
        /// Calls every handler with the arguments of the event.
        /// </summary>
        public void Raise(object sender, object args)
        {
            try
            {
                ArrayList entries;
                lock (_entries)
                {
                    entries = new ArrayList(_entries);
                }
                foreach (DictionaryEntry entry in entries)
                {
                    ((Delegate)entry.Value).DynamicInvoke(sender, args);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Raise", ex);
            }
        }

        #endregion
    }

    /// <summary>
    /// The message hub of the framework and its TACs.
    /// </summary>
    public static class TafReflector
    {
        #region Members

        private const string TafCategory = "TAF";
        private static readonly Hashtable _subscriptions = new Hashtable();

        /// <summary>
        /// Handlers called when the close button may be active.
        /// </summary>
        public static readonly TafReflectorHandlerList<EventHandler> ActivateCloseButton = new TafReflectorHandlerList<EventHandler>();
        /// <summary>
        /// Handlers called when the close button is deactivated.
        /// </summary>
        public static readonly TafReflectorHandlerList<EventHandler> DeactivateCloseButton = new TafReflectorHandlerList<EventHandler>();
        /// <summary>
        /// Handlers called when the close button is hidden.
        /// </summary>
        public static readonly TafReflectorHandlerList<EventHandler> HideCloseButton = new TafReflectorHandlerList<EventHandler>();
        /// <summary>
        /// Handlers called when the close button is shown.
        /// </summary>
        public static readonly TafReflectorHandlerList<EventHandler> ShowCloseButton = new TafReflectorHandlerList<EventHandler>();
        /// <summary>
        /// Handlers called with the messages of the category "TAF".
        /// </summary>
        public static readonly TafReflectorHandlerList<TafReflectorEventHandler> CloseTaf = new TafReflectorHandlerList<TafReflectorEventHandler>();

        /// <summary>
        /// The category of the messages to the status pop-up.
        /// </summary>
        public const string TpsViewStatusCategory = "TPSVIEWSTATUS";

        #endregion

        #region Messages

        /// <summary>
        /// Subscribes a handler to the messages of some categories.
        /// </summary>
        public static void SubscribeCategory(object subscriber, TafReflectorEventHandler handler, string[] categories)
        {
            try
            {
                lock (_subscriptions)
                {
                    foreach (string category in categories)
                    {
                        TafReflectorEventHandler handlers = _subscriptions[category] as TafReflectorEventHandler;
                        _subscriptions[category] = handlers + handler;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException("TafReflector", "SubscribeCategory", ex);
            }
        }

        /// <summary>
        /// Unsubscribes a handler, found by delegate equality, from some categories.
        /// </summary>
        public static void UnsubscribeCategory(object subscriber, TafReflectorEventHandler handler, string[] categories)
        {
            try
            {
                lock (_subscriptions)
                {
                    foreach (string category in categories)
                    {
                        TafReflectorEventHandler handlers = _subscriptions[category] as TafReflectorEventHandler;
                        _subscriptions[category] = handlers - handler;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException("TafReflector", "UnsubscribeCategory", ex);
            }
        }

        /// <summary>
        /// Calls every handler subscribed to the message's category; a message of the category
        /// "TAF" goes to the CloseTaf handlers too.
        /// </summary>
        public static void SendTafReflectorMessage(TafReflectionMessage message)
        {
            try
            {
                TafReflectorEventHandler handlers;
                lock (_subscriptions)
                {
                    handlers = _subscriptions[message.Category] as TafReflectorEventHandler;
                }
                if (handlers != null)
                {
                    handlers(null, message);
                }
                if (message.Category == TafCategory)
                {
                    CloseTaf.Raise(null, message);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException("TafReflector", "SendTafReflectorMessage", ex);
            }
        }

        #endregion

        #region Forms

        /// <summary>
        /// Closes the open forms of the process other than the main frame.
        /// </summary>
        public static void CloseAnyTafForms()
        {
            try
            {
                ArrayList forms = new ArrayList(Application.OpenForms);
                foreach (Form form in forms)
                {
                    if (form != TafApp.MainFrame)
                    {
                        form.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException("TafReflector", "CloseAnyTafForms", ex);
            }
        }

        /// <summary>
        /// Asks the status pop-up to close.
        /// </summary>
        public static void CloseTpsViewStatus()
        {
            try
            {
                SendTafReflectorMessage(new TafReflectionMessage(TpsViewStatusCategory, "CLOSE"));
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException("TafReflector", "CloseTpsViewStatus", ex);
            }
        }

        #endregion
    }
}
