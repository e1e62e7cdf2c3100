/*
 * Keeps the share application's event handlers in one EventHandlerList, keyed by private static
 * objects, and invokes them when ShareEvents raises an event. Instance builds the single manager
 * under a lock and runs LoadModules before publishing it, so every module's Init has already
 * subscribed by the time any caller receives the manager. Each Execute method looks up the
 * combined delegate for its key and, when at least one handler is subscribed, calls it with a new
 * GlobalEventArgs that holds the ObjectState and the share application's ID. Exceptions from
 * handlers are not caught here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using SpaceBuilder.Common;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// The share application's events. Its one instance loads, on first use, the modules that the
    /// share configuration lists under &lt;eventExtensionModules&gt; (&lt;add name=".." type=".."/&gt;,
    /// &lt;remove name=".."/&gt;, &lt;clear/&gt;, in document order); each module subscribes to the
    /// events in its Init. ShareEvents raises them.
    /// </summary>
    public class ShareEventManager
    {
        /// <summary>
        /// Assigned only once LoadModules has returned, so a manager whose modules are still
        /// loading is never stored here.
        /// </summary>
        private static ShareEventManager _self = null;
        /// <summary>
        /// Serializes the creation in Instance, so two threads that both see _self as null cannot
        /// each build and load a manager.
        /// </summary>
        private static readonly object lockObject = new object();

        /// <summary>
        /// One entry per event key. Adding a second handler under the same key combines the two
        /// delegates, so handlers run in the order they subscribed.
        /// </summary>
        private EventHandlerList events = new EventHandlerList();
        /// <summary>
        /// Module instances by their configured name. Only LoadModules reads or changes this.
        /// </summary>
        private Dictionary<string, IShareModule> modules = new Dictionary<string, IShareModule>();

        /// <summary>
        /// Private, so Instance is the only place a manager is created.
        /// </summary>
        private ShareEventManager()
        {
        }

        /// <summary>
        /// If LoadModules throws, _self stays null and the exception leaves this method. The next
        /// call then builds a fresh manager and loads the modules again.
        /// </summary>
        internal static ShareEventManager Instance()
        {
            if (_self == null)
            {
                lock (lockObject)
                {
                    if (_self == null)
                    {
                        ShareEventManager manager = new ShareEventManager();
                        // Modules subscribe to this manager through Init here, before it becomes
                        // visible through _self.
                        manager.LoadModules();
                        _self = manager;
                    }
                }
            }
            return _self;
        }

        private void LoadModules()
        {
            // Without an eventExtensionModules element, no module is loaded, and every Execute
            // call finds no handler and does nothing.
            XElement modulesElement = ShareConfiguration.Instance().ApplicationElement.Element("eventExtensionModules");
            if (modulesElement == null)
                return;

            foreach (XElement element in modulesElement.Elements())
            {
                // Element names other than clear, remove and add match no case and are skipped.
                switch (element.Name.LocalName)
                {
                    case "clear":
                        modules.Clear();
                        break;
                    case "remove":
                        // A remove element without a name attribute throws a
                        // NullReferenceException here. A name that is not in the dictionary is
                        // ignored.
                        modules.Remove(element.Attribute("name").Value);
                        break;
                    case "add":
                        string typeName = element.Attribute("type").Value;
                        // Type.GetType returns null for an unknown name. It resolves short names
                        // only in the calling assembly and mscorlib, so other types need an
                        // assembly-qualified name.
                        Type type = Type.GetType(typeName);
                        if (type == null)
                            throw new Exception(typeName + " does not exist");
                        // Activator.CreateInstance needs a parameterless constructor. The "as"
                        // cast yields null for a type that does not implement IShareModule, which
                        // triggers the throw below.
                        IShareModule module = Activator.CreateInstance(type) as IShareModule;
                        if (module == null)
                            throw new Exception(typeName + " does not implement IShareModule");
                        // Init gets the manager and the module's own add element, so it can read
                        // its settings from that element's attributes. An exception from Init
                        // stops loading and propagates out of Instance.
                        module.Init(this, element);
                        // A later add with the same name replaces the earlier entry in the
                        // dictionary.
                        modules[element.Attribute("name").Value] = module;
                        break;
                }
            }
        }

        #region Events

        /// <summary>
        /// Each event stores its handlers in the events list under its own key instead of in a
        /// delegate field.
        /// </summary>
        public event ShareThreadEventHandler BeforeShareThreadChange
        {
            add { events.AddHandler(EventKey_BeforeShareThreadChange, value); }
            remove { events.RemoveHandler(EventKey_BeforeShareThreadChange, value); }
        }

        public event ShareThreadEventHandler AfterShareThreadChange
        {
            add { events.AddHandler(EventKey_AfterShareThreadChange, value); }
            remove { events.RemoveHandler(EventKey_AfterShareThreadChange, value); }
        }

        public event UserShareThreadEventHandler BeforeUserShareThreadChange
        {
            add { events.AddHandler(EventKey_BeforeUserShareThreadChange, value); }
            remove { events.RemoveHandler(EventKey_BeforeUserShareThreadChange, value); }
        }

        public event UserShareThreadEventHandler AfterUserShareThreadChange
        {
            add { events.AddHandler(EventKey_AfterUserShareThreadChange, value); }
            remove { events.RemoveHandler(EventKey_AfterUserShareThreadChange, value); }
        }

        public event ShareCommentEventHandler BeforeShareCommentChange
        {
            add { events.AddHandler(EventKey_BeforeShareCommentChange, value); }
            remove { events.RemoveHandler(EventKey_BeforeShareCommentChange, value); }
        }

        public event ShareCommentEventHandler AfterShareCommentChange
        {
            add { events.AddHandler(EventKey_AfterShareCommentChange, value); }
            remove { events.RemoveHandler(EventKey_AfterShareCommentChange, value); }
        }

        public event PointChangeOfShareThreadHandler AfterPointChangeOfShareThread
        {
            add { events.AddHandler(EventKey_AfterPointChangeOfShareThread, value); }
            remove { events.RemoveHandler(EventKey_AfterPointChangeOfShareThread, value); }
        }

        public event PointChangeOfShareCommentHandler AfterPointChangeOfShareComment
        {
            add { events.AddHandler(EventKey_AfterPointChangeOfShareComment, value); }
            remove { events.RemoveHandler(EventKey_AfterPointChangeOfShareComment, value); }
        }

        #endregion

        #region Execute

        /// <summary>
        /// These internal methods are what ShareEvents calls. Each passes its own event key to a
        /// shared helper for its handler type.
        /// </summary>
        internal void ExecuteBeforeShareThreadChangeEvents(ShareThread shareThread, ObjectState state)
        {
            ExecuteShareThreadEvent(EventKey_BeforeShareThreadChange, shareThread, state);
        }

        internal void ExecuteAfterShareThreadChangeEvents(ShareThread shareThread, ObjectState state)
        {
            ExecuteShareThreadEvent(EventKey_AfterShareThreadChange, shareThread, state);
        }

        internal void ExecuteBeforeUserShareThreadChangeEvents(UserShareThread userShareThread, ObjectState state)
        {
            ExecuteUserShareThreadEvent(EventKey_BeforeUserShareThreadChange, userShareThread, state);
        }

        internal void ExecuteAfterUserShareThreadChangeEvents(UserShareThread userShareThread, ObjectState state)
        {
            ExecuteUserShareThreadEvent(EventKey_AfterUserShareThreadChange, userShareThread, state);
        }

        internal void ExecuteBeforeShareCommentChangeEvents(ShareComment shareComment, ObjectState state)
        {
            ExecuteShareCommentEvent(EventKey_BeforeShareCommentChange, shareComment, state);
        }

        internal void ExecuteAfterShareCommentChangeEvents(ShareComment shareComment, ObjectState state)
        {
            ExecuteShareCommentEvent(EventKey_AfterShareCommentChange, shareComment, state);
        }

        internal void ExecutePointChangeOfShareThreadEvents(ShareThread thread, ObjectState state, UserPointDirection userPointDirection)
        {
            // The "as" cast gives null when no handler has subscribed to this key.
            PointChangeOfShareThreadHandler handler = events[EventKey_AfterPointChangeOfShareThread] as PointChangeOfShareThreadHandler;
            if (handler != null)
                handler(thread, new GlobalEventArgs(state, ApplicationIDs.Instance().Share()), userPointDirection);
        }

        internal void ExecutePointChangeOfShareCommentEvents(ShareComment comment, ObjectState state, UserPointDirection userPointDirection)
        {
            PointChangeOfShareCommentHandler handler = events[EventKey_AfterPointChangeOfShareComment] as PointChangeOfShareCommentHandler;
            if (handler != null)
                handler(comment, new GlobalEventArgs(state, ApplicationIDs.Instance().Share()), userPointDirection);
        }

        /// <summary>
        /// All handlers in the combined delegate share one GlobalEventArgs. If a handler throws,
        /// the handlers after it do not run and the exception reaches the caller.
        /// </summary>
        private void ExecuteShareThreadEvent(object eventKey, ShareThread shareThread, ObjectState state)
        {
            ShareThreadEventHandler handler = events[eventKey] as ShareThreadEventHandler;
            if (handler != null)
                handler(shareThread, new GlobalEventArgs(state, ApplicationIDs.Instance().Share()));
        }

        private void ExecuteUserShareThreadEvent(object eventKey, UserShareThread userShareThread, ObjectState state)
        {
            UserShareThreadEventHandler handler = events[eventKey] as UserShareThreadEventHandler;
            if (handler != null)
                handler(userShareThread, new GlobalEventArgs(state, ApplicationIDs.Instance().Share()));
        }

        private void ExecuteShareCommentEvent(object eventKey, ShareComment shareComment, ObjectState state)
        {
            ShareCommentEventHandler handler = events[eventKey] as ShareCommentEventHandler;
            if (handler != null)
                handler(shareComment, new GlobalEventArgs(state, ApplicationIDs.Instance().Share()));
        }

        #endregion

        /// <summary>
        /// Static, so the keys are shared by every manager built. Each is a distinct object, so the
        /// lookup goes by reference identity.
        /// </summary>
        private static readonly object EventKey_BeforeShareThreadChange = new object();
        private static readonly object EventKey_AfterShareThreadChange = new object();
        private static readonly object EventKey_BeforeUserShareThreadChange = new object();
        private static readonly object EventKey_AfterUserShareThreadChange = new object();
        private static readonly object EventKey_BeforeShareCommentChange = new object();
        private static readonly object EventKey_AfterShareCommentChange = new object();
        private static readonly object EventKey_AfterPointChangeOfShareThread = new object();
        private static readonly object EventKey_AfterPointChangeOfShareComment = new object();
    }
}
