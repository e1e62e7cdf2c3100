/*
 * Keeps the micro-blog's four events in one EventHandlerList on a single manager that is built
 * once, on first use. Building it reads the module list from configuration, creates each listed
 * type and hands it the manager, so modules are subscribed before Instance first returns. Code
 * that stores posts and comments calls the Execute methods, which fetch the combined delegate
 * stored under an event's key and call it with GlobalEventArgs carrying the given state and the
 * micro-blog's application ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using SpaceBuilder.Common;

namespace SpaceBuilder.MicroBlog
{
    /// <summary>
    /// The micro-blog's events. The single manager loads, on first use, the modules listed in the
    /// eventExtensionModules of the "MicroBlog" application element (&lt;add name=".." type=".."/&gt;,
    /// &lt;remove name=".."/&gt;, &lt;clear/&gt;, in document order); each module subscribes in
    /// its Init. The Execute methods raise the events.
    /// </summary>
    public class MicroBlogEventManager
    {
        /// <summary>
        /// Null until the first Instance call; after that, every call returns this same object.
        /// </summary>
        private static MicroBlogEventManager _self = null;
        private static readonly object lockObject = new object();

        /// <summary>
        /// Each key is a distinct object, and EventHandlerList finds entries by that object, so the
        /// four events never share a handler list.
        /// </summary>
        private static readonly object EventKey_BeforMicroBlogBodyChange = new object();
        private static readonly object EventKey_BeforMicroBlogCommentChange = new object();
        private static readonly object EventKey_AfterPointChangeOfMicroBlogThread = new object();
        private static readonly object EventKey_AfterPointChangeOfMicroBlogComent = new object();

        private EventHandlerList Events = new EventHandlerList();
        /// <summary>
        /// Maps each configured name to its module. Removing or clearing entries only drops them
        /// from this dictionary; handlers a module added in Init stay on the events.
        /// </summary>
        private Dictionary<string, IMicroBlogModule> modules = new Dictionary<string, IMicroBlogModule>();

        private MicroBlogEventManager() { }

        public static MicroBlogEventManager Instance()
        {
            // Unlocked check so calls after the first one skip the lock.
            if (_self == null)
            {
                lock (lockObject)
                {
                    // Checked again under the lock because another thread may have built the
                    // manager while this one waited.
                    if (_self == null)
                    {
                        // Set before the modules load, so that a module's Init gets this manager.
                        _self = new MicroBlogEventManager();
                        XElement modulesElement = ApplicationConfigurations.Instance().GetConfig("MicroBlog").ApplicationElement.Element("eventExtensionModules");
                        if (modulesElement != null)
                        {
                            foreach (XElement element in modulesElement.Elements())
                            {
                                // Elements other than clear, remove and add are skipped. Order
                                // matters: with add a, clear, add b, the dictionary ends holding
                                // only b, but a's handlers remain subscribed.
                                switch (element.Name.LocalName)
                                {
                                    case "clear":
                                        _self.modules.Clear();
                                        break;
                                    case "remove":
                                        // Removing a name that is not present does nothing, but a
                                        // remove element without a name attribute throws a
                                        // NullReferenceException.
                                        _self.modules.Remove(element.Attribute("name").Value);
                                        break;
                                    case "add":
                                        string typeName = element.Attribute("type").Value;
                                        // Type.GetType without throwOnError returns null for a
                                        // name it cannot resolve, which is why the next check is
                                        // needed.
                                        Type type = Type.GetType(typeName);
                                        if (type == null)
                                            throw new Exception(typeName + " does not exist");
                                        // The as cast gives null when the created object does not
                                        // implement IMicroBlogModule, rather than throwing.
                                        IMicroBlogModule module = Activator.CreateInstance(type) as IMicroBlogModule;
                                        if (module == null)
                                            throw new Exception(typeName + " does not implement IMicroBlogModule");
                                        // Init runs before the module is stored. If Init throws,
                                        // the exception leaves Instance and the module is never
                                        // stored.
                                        module.Init(_self, element);
                                        // A second add with the same name replaces the stored
                                        // module, but the first module's handlers stay subscribed.
                                        _self.modules[element.Attribute("name").Value] = module;
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            return _self;
        }

        /// <summary>
        /// Raised before a post is stored, to format its body.
        /// </summary>
        public event MicroBlogBodyEventHandler BeforMicroBlogBodyChange
        {
            add { Events.AddHandler(EventKey_BeforMicroBlogBodyChange, value); }
            remove { Events.RemoveHandler(EventKey_BeforMicroBlogBodyChange, value); }
        }

        /// <summary>
        /// Raised before a comment is stored, to format its body.
        /// </summary>
        public event MicroBlogCommentEventHandler BeforMicroBlogCommentChange
        {
            add { Events.AddHandler(EventKey_BeforMicroBlogCommentChange, value); }
            remove { Events.RemoveHandler(EventKey_BeforMicroBlogCommentChange, value); }
        }

        /// <summary>
        /// Raised when a post earns or loses its author points.
        /// </summary>
        public event PointChangeOfMicroBlogThreadHandler AfterPointChangeOfMicroBlogThread
        {
            add { Events.AddHandler(EventKey_AfterPointChangeOfMicroBlogThread, value); }
            remove { Events.RemoveHandler(EventKey_AfterPointChangeOfMicroBlogThread, value); }
        }

        /// <summary>
        /// Raised when a comment earns or loses its author points.
        /// </summary>
        public event PointChangeOfMicroBlogCommentHandler AfterPointChangeOfMicroBlogComent
        {
            add { Events.AddHandler(EventKey_AfterPointChangeOfMicroBlogComent, value); }
            remove { Events.RemoveHandler(EventKey_AfterPointChangeOfMicroBlogComent, value); }
        }

        /// <summary>
        /// Raises BeforMicroBlogBodyChange and returns what its (last) handler returns: the IDs of
        /// the members the post names; null without handlers.
        /// </summary>
        public List<int> ExecuteBeforMicroBlogBodyChangeEvents(MicroBlogThread thread, ObjectState state)
        {
            // The indexer returns the combined delegate for the key, or null if nothing was ever
            // added or every handler was removed.
            MicroBlogBodyEventHandler handler = Events[EventKey_BeforMicroBlogBodyChange] as MicroBlogBodyEventHandler;
            if (handler == null)
                return null;
            // All handlers in this call receive the same GlobalEventArgs object, so changes one
            // handler makes to it are seen by the handlers that run after it.
            return handler(thread, new GlobalEventArgs(state, ApplicationIDs.Instance().MicroBlog()));
        }

        public void ExecuteBeforMicroBlogCommentChangeEvents(MicroBlogComment comment, ObjectState state)
        {
            MicroBlogCommentEventHandler handler = Events[EventKey_BeforMicroBlogCommentChange] as MicroBlogCommentEventHandler;
            if (handler != null)
                handler(comment, new GlobalEventArgs(state, ApplicationIDs.Instance().MicroBlog()));
        }

        /// <summary>
        /// userPointDirection is passed on unchanged, so handlers decide from it whether points are
        /// granted or taken back.
        /// </summary>
        public void ExecutePointChangeOfMicroBlogThreadEvents(MicroBlogThread thread, ObjectState state, UserPointDirection userPointDirection)
        {
            PointChangeOfMicroBlogThreadHandler handler = Events[EventKey_AfterPointChangeOfMicroBlogThread] as PointChangeOfMicroBlogThreadHandler;
            if (handler != null)
                handler(thread, new GlobalEventArgs(state, ApplicationIDs.Instance().MicroBlog()), userPointDirection);
        }

        public void ExecutePointChangeOfMicroBlogCommentEvents(MicroBlogComment comment, ObjectState state, UserPointDirection userPointDirection)
        {
            PointChangeOfMicroBlogCommentHandler handler = Events[EventKey_AfterPointChangeOfMicroBlogComent] as PointChangeOfMicroBlogCommentHandler;
            if (handler != null)
                handler(comment, new GlobalEventArgs(state, ApplicationIDs.Instance().MicroBlog()), userPointDirection);
        }
    }
}
