using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Singleton hub of the friendship events. The IFriendModule extension modules listed under
    /// "friendEventExtensionModules" in the main configuration and in the applications'
    /// configuration files subscribe to its events; they are built once, inside Instance(). The
    /// events are raised through FriendEvents.
    /// </summary>
    public class FriendEventManager
    {
        private EventHandlerList Events = new EventHandlerList();

        /// <summary>
        /// Modules by their configured name. A later "add" with the same name replaces the stored
        /// instance.
        /// </summary>
        private Dictionary<string, IFriendModule> modules = new Dictionary<string, IFriendModule>();
        private static FriendEventManager _self = null;
        private static readonly object lockObject = new object();

        private FriendEventManager() { }

        /// <summary>
        /// The first caller builds the instance and loads the modules: "add" creates the named
        /// type and calls its Init, "remove" drops a module by name and "clear" drops them all,
        /// applied in the order the configuration lists them (the main configuration first).
        /// </summary>
        internal static FriendEventManager Instance()
        {
            if (_self == null)
            {
                lock (lockObject)
                {
                    if (_self == null)
                    {
                        // Assigned before the modules load, because each module's Init receives it.
                        _self = new FriendEventManager();

                        SPBConfig config = SPBConfig.Instance();
                        IEnumerable<XElement> xml = config.XmlRootElement.Descendants("friendEventExtensionModules");

                        Dictionary<int, Application> applications = Applications.GetApplications();
                        string fileName = string.Empty;
                        foreach (KeyValuePair<int, Application> kvp in applications)
                        {
                            // Outside a request the path is built from the AppDomain base
                            // directory.
                            if (System.Web.HttpContext.Current != null)
                                fileName = System.Web.HttpContext.Current.Server.MapPath(string.Format("~/Config/Applications/{0}.config", kvp.Value.ApplicationKey));
                            else
                                fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("Config/Applications/{0}.config", kvp.Value.ApplicationKey));

                            if (!File.Exists(fileName))
                                continue;

                            XElement applicationConfig = XElement.Load(fileName);
                            xml = xml.Union(applicationConfig.Descendants("friendEventExtensionModules"));
                        }

                        foreach (XElement xeExtensionModules in xml)
                        {
                            foreach (XElement xe in xeExtensionModules.Elements())
                            {
                                if (xe.NodeType == XmlNodeType.Comment)
                                    continue;

                                switch (xe.Name.LocalName)
                                {
                                    case "clear":
                                        _self.modules.Clear();
                                        break;
                                    case "remove":
                                        string removeName = xe.Attribute("name").Value;
                                        if (_self.modules.ContainsKey(removeName))
                                            _self.modules.Remove(removeName);
                                        break;
                                    case "add":
                                        string name = xe.Attribute("name").Value;
                                        string typeName = xe.Attribute("type").Value;
                                        Type type = Type.GetType(typeName);
                                        if (null == type)
                                            throw new Exception(typeName + " does not exist");

                                        IFriendModule module = Activator.CreateInstance(type) as IFriendModule;
                                        if (module == null)
                                            throw new Exception(typeName + " does not implement IFriendModule or is not configured correctly");

                                        module.Init(_self, xe);
                                        _self.modules[name] = module;
                                        break;
                                    default:
                                        continue;
                                }
                            }
                        }
                    }
                }
            }
            return _self;
        }

        #region Friend Event

        private static object EventKey_BeforeFriendChange = new Object();
        private static object EventKey_AfterFriendChange = new Object();

        public event FriendEventHandler BeforeFriendChange
        {
            add { Events.AddHandler(EventKey_BeforeFriendChange, value); }
            remove { Events.RemoveHandler(EventKey_BeforeFriendChange, value); }
        }

        public event FriendEventHandler AfterFriendChange
        {
            add { Events.AddHandler(EventKey_AfterFriendChange, value); }
            remove { Events.RemoveHandler(EventKey_AfterFriendChange, value); }
        }

        internal void ExecuteBeforeFriendChange(Friend friend, ObjectState state)
        {
            ExecuteFriendEvent(EventKey_BeforeFriendChange, friend, state);
        }

        internal void ExecuteAfterFriendChange(Friend friend, ObjectState state)
        {
            ExecuteFriendEvent(EventKey_AfterFriendChange, friend, state);
        }

        /// <summary>
        /// Handlers run on the caller's thread in subscription order; friendships belong to the
        /// user application.
        /// </summary>
        protected void ExecuteFriendEvent(object eventKey, Friend friend, ObjectState state)
        {
            FriendEventHandler handler = Events[eventKey] as FriendEventHandler;
            if (handler != null)
                handler(friend, new GlobalEventArgs(state, ApplicationIDs.Instance().User()));
        }

        #endregion
    }
}
