using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The site's events that every application handles (a member's deletion). On first use it
    /// loads the modules of &lt;globalEventExtensionModules&gt; in the site's configuration:
    /// &lt;add name=".." type=".."/&gt;, &lt;remove name=".."/&gt;, &lt;clear/&gt;.
    /// </summary>
    public class GlobalEventManager
    {
        private static GlobalEventManager instance = null;
        private static readonly object lockObject = new object();

        private GlobalEventManager()
        {
        }

        public static GlobalEventManager Instance()
        {
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                        instance = Load();
                }
            }
            return instance;
        }

        /// <summary>
        /// A member is deleted with his content.
        /// </summary>
        public event UserDeleteEventHandler UserDelete;

        /// <summary>
        /// A member is deleted and his content given to another.
        /// </summary>
        public event UserDeleteEventHandler UserDeleteAndReassignContent;

        public void ExecuteUserDelete(User user)
        {
            UserDeleteEventHandler handler = UserDelete;
            if (handler != null)
                handler(user, string.Empty);
        }

        public void ExecuteUserDeleteAndReassignContent(User user, string reassignUserName)
        {
            UserDeleteEventHandler handler = UserDeleteAndReassignContent;
            if (handler != null)
                handler(user, reassignUserName);
        }

        /// <summary>
        /// Builds the manager and inits the modules that the list leaves, in its order.
        /// </summary>
        private static GlobalEventManager Load()
        {
            GlobalEventManager manager = new GlobalEventManager();
            List<XElement> modules = new List<XElement>();
            XElement section = SPBConfig.Instance().XmlRootElement.Element("globalEventExtensionModules");
            if (section != null)
            {
                foreach (XElement element in section.Elements())
                {
                    string name = (string)element.Attribute("name");
                    if (element.Name.LocalName == "clear")
                        modules.Clear();
                    else if (element.Name.LocalName == "remove" || element.Name.LocalName == "add")
                        modules.RemoveAll(module => (string)module.Attribute("name") == name);
                    if (element.Name.LocalName == "add")
                        modules.Add(element);
                }
            }

            foreach (XElement element in modules)
            {
                string typeName = element.Attribute("type").Value;
                Type type = Type.GetType(typeName);
                IGlobalModule module = type == null ? null : Activator.CreateInstance(type) as IGlobalModule;
                if (module == null)
                    throw new Exception(typeName + " does not exist or does not implement IGlobalModule");
                module.Init(manager, element);
            }
            return manager;
        }
    }
}
