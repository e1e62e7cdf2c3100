/*
 * Acts as one shared point where site events are raised and handled: code in this assembly calls
 * an Execute method, and every handler attached to the matching public event runs synchronously on
 * the caller's thread. Most handlers come from service modules named in configuration. Instance
 * builds the single manager, reads the "serviceEventExtensionModules" sections of the site config
 * and of each application's config file, creates each listed module, and passes the manager to the
 * module so it can attach handlers. Each event keeps its delegate chain in one EventHandlerList
 * under its own static key object. Each Execute method looks that chain up by key, does nothing if
 * the chain is empty, and otherwise builds the arguments its handler type expects.
 */
#region Using
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Configuration.Provider;
using System.IO;
using System.Xml;
#endregion


namespace SpaceBuilder.Common
{
    /// <summary>
    /// The private constructor and the static Instance method allow only one manager per
    /// application domain, so every subscription and every raise goes through that object.
    /// </summary>
    public class ServiceEventManager
    {
        /// <summary>
        /// Holds the delegate chain of every event, keyed by the static EventKey_ objects below; an
        /// event with no subscribers has no entry, so looking it up gives null.
        /// </summary>
        private EventHandlerList Events = new EventHandlerList();
        /// <summary>
        /// Holds the modules created from configuration, keyed by their "name" attribute; a later
        /// "remove" or "clear" entry can drop them from here.
        /// </summary>
        private Dictionary<string, IServiceModule> modules = new Dictionary<string, IServiceModule>();
        /// <summary>
        /// Stays null until a load in Instance completes; it is read once outside the lock so that
        /// later calls skip locking.
        /// </summary>
        private static ServiceEventManager _self = null;
        private static readonly object lockObject = new object();

        #region 全局事件相关
        private ServiceEventManager() { }

        internal static ServiceEventManager Instance()
        {
            if (ServiceEventManager._self == null)
            {
                lock (ServiceEventManager.lockObject)
                {
                    if (ServiceEventManager._self == null)
                    {
                        // The instance is built with its modules first and published in _self
                        // last, so that no caller gets it half loaded and a failed load is tried
                        // again by the next call; each module's Init receives it at the "add" step.
                        ServiceEventManager self = new ServiceEventManager();

                        // The site config's own sections are taken first, so their entries are
                        // applied before any application's.
                        SPBConfig config = SPBConfig.Instance();
                        IEnumerable<XElement> xml = config.XmlRootElement.Descendants("serviceEventExtensionModules");

                        // Each registered application may add more sections from
                        // Config/Applications/{ApplicationKey}.config.
                        Dictionary<int, Application> applications = Applications.GetApplications();

                        string fileName = string.Empty;

                        foreach (KeyValuePair<int, Application> kvp in applications)
                        {
                            // Inside a web request the path is mapped from the site root; outside
                            // one it is built from the application domain's base directory.
                            if (System.Web.HttpContext.Current != null)
                                fileName = System.Web.HttpContext.Current.Server.MapPath(string.Format("~/Config/Applications/{0}.config", kvp.Value.ApplicationKey));
                            else
                                fileName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("Config/Applications/{0}.config", kvp.Value.ApplicationKey));

                            // An application without a config file adds nothing; the load does not
                            // fail because of it.
                            if (!File.Exists(fileName))
                                continue;

                            XElement applicationConfigElement = XElement.Load(fileName);
                            IEnumerable<XElement> extendXml = applicationConfigElement.Descendants("serviceEventExtensionModules");
                            // Union is evaluated lazily and compares XElement objects by
                            // reference, so every loaded section is kept: the site config's first,
                            // then the applications' in the dictionary's enumeration order.
                            xml = xml.Union(extendXml);
                        }


                        // Entries are applied in sequence, so a later "remove" or "clear" can undo
                        // modules that earlier sections added, including those from the site
                        // config.
                        foreach (XElement xeExtensionModules in xml)
                        {
                            foreach (XElement xe in xeExtensionModules.Elements())
                            {
                                if (xe.NodeType == XmlNodeType.Comment)
                                    continue;

                                // Element names other than clear, remove and add are ignored.
                                switch (xe.Name.LocalName)
                                {
                                    case "clear":
                                        // Only the dictionary is emptied; handlers that the
                                        // dropped modules attached in Init stay subscribed in
                                        // Events.
                                        self.modules.Clear();
                                        break;
                                    case "remove":
                                        // An element without a "name" attribute makes Value throw;
                                        // removing a name that was never added does nothing.
                                        string removeName = xe.Attribute("name").Value;
                                        if (self.modules.ContainsKey(removeName))
                                            self.modules.Remove(removeName);
                                        break;
                                    case "add":
                                        // Both "name" and "type" must be present. The type string
                                        // goes to Type.GetType, so a type outside this assembly
                                        // and mscorlib needs an assembly-qualified name.
                                        string addName = xe.Attribute("name").Value;
                                        string typeName = xe.Attribute("type").Value;
                                        Type type = Type.GetType(typeName);
                                        if (null == type)
                                            throw new Exception(typeName + " does not exist");

                                        // CreateInstance needs a public parameterless constructor,
                                        // and the created object must implement IServiceModule, or
                                        // the load fails.
                                        IServiceModule module = System.Activator.CreateInstance(type) as IServiceModule;
                                        if (module == null)
                                            throw new Exception(typeName + " does not implement IServiceModule or is not configured correctly");

                                        // Init runs before the module is stored; if it throws, the
                                        // whole load aborts and no manager is published.
                                        module.Init(self, xe);
                                        // Adding a name that already exists replaces the stored
                                        // module, but the earlier module's handlers stay attached,
                                        // so both can react to events.
                                        self.modules[addName] = module;

                                        break;
                                    default:
                                        continue;
                                }
                            }
                        }
                        ServiceEventManager._self = self;
                    }
                }
            }
            // After the first successful load, every call returns this same object without taking
            // the lock.
            return _self;
        }
        #endregion




        #region GuestBook Post Event

        #region Key
        /// <summary>
        /// EventHandlerList compares keys by reference, so each new Object() gives its event its
        /// own chain. The keys are static because only one manager exists.
        /// </summary>
        private static object EventKey_BeforeGuestbookPostChange = new Object();
        private static object EventKey_AfterGuestbookPostChange = new Object();
        #endregion

        /// <summary>
        /// Subscribing combines the handler into the chain under this key; unsubscribing removes
        /// the last matching occurrence of that handler.
        /// </summary>
        public event GuestbookPostEventHandler BeforeGuestbookPostChange
        {
            add { Events.AddHandler(EventKey_BeforeGuestbookPostChange, value); }
            remove { Events.RemoveHandler(EventKey_BeforeGuestbookPostChange, value); }
        }

        public event GuestbookPostEventHandler AfterGuestbookPostChange
        {
            add { Events.AddHandler(EventKey_AfterGuestbookPostChange, value); }
            remove { Events.RemoveHandler(EventKey_AfterGuestbookPostChange, value); }
        }


        /// <summary>
        /// The caller builds the GlobalEventArgs, and handlers receive it unchanged.
        /// </summary>
        internal void ExecuteBeforeGuestbookPostChange(GuestbookPost post, GlobalEventArgs e)
        {
            ExecuteGuestbookPostEvent(EventKey_BeforeGuestbookPostChange, post, e);
        }
        internal void ExecuteAfterGuestbookPostChange(GuestbookPost post, GlobalEventArgs e)
        {
            ExecuteGuestbookPostEvent(EventKey_AfterGuestbookPostChange, post, e);
        }

        /// <summary>
        /// Handlers run in the order they subscribed; if one throws, the handlers after it are
        /// skipped and the exception reaches the caller of the Execute method.
        /// </summary>
        protected void ExecuteGuestbookPostEvent(object eventKey, GuestbookPost post, GlobalEventArgs e)
        {
            GuestbookPostEventHandler handler
                 = Events[eventKey] as GuestbookPostEventHandler;
            if (handler != null)
                handler(post, e);
        }

        #endregion




        #region Rate Event

        #region Key
        private static object EventKey_Rate = new Object();
        #endregion

        public event RateEventHandler Rate
        {
            add { Events.AddHandler(EventKey_Rate, value); }
            remove { Events.RemoveHandler(EventKey_Rate, value); }
        }

        /// <summary>
        /// Rating handlers always receive ObjectState.None together with the given application ID.
        /// </summary>
        internal void ExecuteRateEvents(Rating rating, int applicationID)
        {
            RateEventHandler handler
                = Events[EventKey_Rate] as RateEventHandler;
            if (handler != null)
            {
                handler(rating, new GlobalEventArgs(ObjectState.None, applicationID));
            }
        }

        #endregion

        



        #region SiteCatgory Event
        #region Key
        /// <summary>
        /// Move and merge share one handler type but use separate keys, so a subscriber to one is
        /// never called for the other.
        /// </summary>
        private static object EventKey_BeforeSiteCategoryMove = new Object();
        private static object EventKey_BeforeSiteCategoryMerge = new Object();
        private static object EventKey_AfterSiteCategoryChange = new Object();
        #endregion

        public event SiteCategoryMoveOrMergeEventHandler BeforeSiteCategoryMerge
        {
            add { Events.AddHandler(EventKey_BeforeSiteCategoryMerge, value); }
            remove { Events.RemoveHandler(EventKey_BeforeSiteCategoryMerge, value); }
        }
        public event SiteCategoryMoveOrMergeEventHandler BeforeSiteCategoryMove
        {
            add { Events.AddHandler(EventKey_BeforeSiteCategoryMove, value); }
            remove { Events.RemoveHandler(EventKey_BeforeSiteCategoryMove, value); }
        }

        public event SiteCategoryChangeEventHandler AfterSiteCategoryChange
        {
            add { Events.AddHandler(EventKey_AfterSiteCategoryChange, value); }
            remove { Events.RemoveHandler(EventKey_AfterSiteCategoryChange, value); }
        }


        internal void ExecuteBeforeSiteCategoryMove(SiteCategory fromSiteCategory, SiteCategory toSiteCategory)
        {
            ExecuteSiteCategoryMoveOrMergeEvent(EventKey_BeforeSiteCategoryMove, fromSiteCategory, toSiteCategory);
        }
        internal void ExecuteBeforeSiteCategoryMerge(SiteCategory fromSiteCategory, SiteCategory toSiteCategory)
        {
            ExecuteSiteCategoryMoveOrMergeEvent(EventKey_BeforeSiteCategoryMerge, fromSiteCategory, toSiteCategory);
        }


        /// <summary>
        /// Handlers receive only the source and target categories, with no GlobalEventArgs.
        /// </summary>
        protected void ExecuteSiteCategoryMoveOrMergeEvent(object eventKey, SiteCategory fromSiteCategory, SiteCategory toSiteCategory)
        {
            SiteCategoryMoveOrMergeEventHandler handler = Events[eventKey] as SiteCategoryMoveOrMergeEventHandler;
            if (handler != null)
                handler(fromSiteCategory, toSiteCategory);
        }

        /// <summary>
        /// The application ID and the state are wrapped into a new GlobalEventArgs each time this
        /// event is raised.
        /// </summary>
        internal void ExecuteAfterSiteCategoryChange(SiteCategory siteCategory, int applicationID, ObjectState objectState)
        {
            ExecuteSiteCategoryChangeEvent(EventKey_AfterSiteCategoryChange, siteCategory, applicationID, objectState);
        }

        protected void ExecuteSiteCategoryChangeEvent(object eventKey, SiteCategory siteCategory, int applicationID, ObjectState objectState)
        {
            SiteCategoryChangeEventHandler handler = Events[eventKey] as SiteCategoryChangeEventHandler;
            if (handler != null)
                handler(siteCategory, new GlobalEventArgs(objectState, applicationID));
        }
        #endregion





        #region RecomnededItem Event
        #region Key
        private static object EventKey_RecommendedItem = new Object();
        #endregion

        public event RecommendedItemEventHandler RecommendedItemChange
        {
            add { Events.AddHandler(EventKey_RecommendedItem, value); }
            remove { Events.RemoveHandler(EventKey_RecommendedItem, value); }
        }

        internal void ExecuteRecommendedItemChange(RecommendedItem commendedItem, ObjectState state)
        {
            ExecuteRecommendedItemEvent(EventKey_RecommendedItem, commendedItem, state);
        }

        protected void ExecuteRecommendedItemEvent(object eventKey, RecommendedItem commendedItem, ObjectState state)
        {
            RecommendedItemEventHandler handler
                = Events[eventKey] as RecommendedItemEventHandler;
            if (handler != null)
            {
                // The application ID is read from the item, so a null item fails here whenever a
                // handler is attached.
                handler(commendedItem, new GlobalEventArgs(state,commendedItem.ApplicationID));
            }
        }
        #endregion

               




        #region PrivateMessage Event
        #region Key
        private static object EventKey_NewPrivateMessage = new Object();
        private static object EventKey_ReplyPrivateMessage = new Object();
        #endregion

        public event PrivateMessageEventHandler NewPrivateMessage
        {
            add { Events.AddHandler(EventKey_NewPrivateMessage, value); }
            remove { Events.RemoveHandler(EventKey_NewPrivateMessage, value); }
        }
        public event PrivateMessageEventHandler ReplyPrivateMessage
        {
            add { Events.AddHandler(EventKey_ReplyPrivateMessage, value); }
            remove { Events.RemoveHandler(EventKey_ReplyPrivateMessage, value); }
        }

        internal void ExecuteNewPrivateMessageEvents(PrivateMessage pm)
        {
            // A new message has no post, so handlers receive null for privateMessagePost and must
            // allow for it.
            ExecutePrivateMessageEvent(EventKey_NewPrivateMessage, pm, null);
        }

        internal void ExecuteReplyPrivateMessageEvents(PrivateMessage pm, PrivateMessagePost privateMessagePost)
        {
            ExecutePrivateMessageEvent(EventKey_ReplyPrivateMessage, pm,privateMessagePost);
        }

        protected void ExecutePrivateMessageEvent(object eventKey, PrivateMessage pm, PrivateMessagePost privateMessagePost)
        {
            PrivateMessageEventHandler handler
                = Events[eventKey] as PrivateMessageEventHandler;
            if (handler != null)
            {
                // New messages and replies are both reported as ObjectState.Create under the user
                // application's ID.
                handler(pm, privateMessagePost, new GlobalEventArgs(ObjectState.Create, ApplicationIDs.Instance().User()));
            }
        }
        #endregion


        #region Request Event
        #region Key
        private static object EventKey_BeforeInvitation = new Object();
        private static object EventKey_NewInvitation = new Object();
        private static object EventKey_InvitationStatusChange = new Object();
        #endregion

        public event InvitationEventHandler BeforeInvitation
        {
            add { Events.AddHandler(EventKey_BeforeInvitation, value); }
            remove { Events.RemoveHandler(EventKey_BeforeInvitation, value); }
        }
        public event InvitationEventHandler NewInvitation
        {
            add { Events.AddHandler(EventKey_NewInvitation, value); }
            remove { Events.RemoveHandler(EventKey_NewInvitation, value); }
        }
        public event InvitationEventHandler InvitationStatusChange
        {
            add { Events.AddHandler(EventKey_InvitationStatusChange, value); }
            remove { Events.RemoveHandler(EventKey_InvitationStatusChange, value); }
        }



        /// <summary>
        /// BeforeInvitation and NewInvitation both send ObjectState.Create; a handler can tell them
        /// apart only by which event it subscribed to.
        /// </summary>
        internal void ExecuteBeforeInvitationEvents(Invitation invitation)
        {
            ExecuteRequestEvent(EventKey_BeforeInvitation, invitation,ObjectState.Create);
        }

        internal void ExecuteNewInvitationEvents(Invitation invitation)
        {
            ExecuteRequestEvent(EventKey_NewInvitation, invitation,ObjectState.Create);
        }

        internal void ExecuteInvitationStatusChangeEvents(Invitation invitation)
        {
            // A change of status is reported as ObjectState.Update.
            ExecuteRequestEvent(EventKey_InvitationStatusChange, invitation,ObjectState.Update);
        }

        protected void ExecuteRequestEvent(object eventKey, Invitation invitation,ObjectState state)
        {
            InvitationEventHandler handler
                = Events[eventKey] as InvitationEventHandler;
            if (handler != null)
            {
                // The application ID comes from the invitation, so the invitation must not be null
                // when a handler is attached.
                handler(invitation, new GlobalEventArgs(state, invitation.ApplicationID));
            }
        }
        #endregion




        #region Filter Event
        #region Key
        private static object EventKey_FilterAttachmentInBody = new Object();
        #endregion

        public event FilterAttachmentInBodyEventHandler FilterAttachmentInBody
        {
            add { Events.AddHandler(EventKey_FilterAttachmentInBody, value); }
            remove { Events.RemoveHandler(EventKey_FilterAttachmentInBody, value); }
        }


        /// <summary>
        /// body is passed by reference to every handler in the chain, so each handler sees the text
        /// as the earlier ones changed it, and the caller gets the final text back. For example, if
        /// one handler replaces an attachment tag and a second wraps the result, the caller
        /// receives the wrapped replacement.
        /// </summary>
        internal void ExecuteFilterAttachmentInBody(ref string body, int applicationID, IList<Attachment> attachments)
        {
            ExecuteFilterAttachmentInBodyEvent(EventKey_FilterAttachmentInBody, ref body, applicationID, attachments);
        }

        protected void ExecuteFilterAttachmentInBodyEvent(object eventKey, ref string body, int applicationID, IList<Attachment> attachments)
        {
            FilterAttachmentInBodyEventHandler handler
                = Events[eventKey] as FilterAttachmentInBodyEventHandler;
            // With no subscribers, body comes back unchanged.
            if (handler != null)
                handler(ref body, applicationID, attachments);
        }
        #endregion



        #region Favorite Event
        #region Key
        private static object EventKey_Favorite = new Object();
        #endregion

        public event FavoriteEventHandler FavoriteChange
        {
            add { Events.AddHandler(EventKey_Favorite, value); }
            remove { Events.RemoveHandler(EventKey_Favorite, value); }
        }

        internal void ExecuteFavoriteEvents(Favorite favorite, string favoriteItemKey, ObjectState state)
        {
            ExecuteFavoriteEvent(EventKey_Favorite, favorite, favoriteItemKey, state);
        }

        protected void ExecuteFavoriteEvent(object eventKey, Favorite favorite, string favoriteItemKey, ObjectState state)
        {
            FavoriteEventHandler handler
                = Events[eventKey] as FavoriteEventHandler;
            if (handler != null)
            {
                // Favorite handlers receive the state directly, with no GlobalEventArgs and no
                // application ID.
                handler(favorite, favoriteItemKey, state);
            }
        }
        #endregion



        #region ConvertibleGiftExchange Event
        #region Key
        private static object EventKey_BeforeConvertibleGiftExchangeApplyChange = new Object();
        private static object EventKey_AfterConvertibleGiftExchangeApplyChange = new Object();
        #endregion

        public event ConvertibleGiftExchangeApplyEventHandler BeforeConvertibleGiftExchangeApplyChange
        {
            add { Events.AddHandler(EventKey_BeforeConvertibleGiftExchangeApplyChange, value); }
            remove { Events.RemoveHandler(EventKey_BeforeConvertibleGiftExchangeApplyChange, value); }
        }
        public event ConvertibleGiftExchangeApplyEventHandler AfterConvertibleGiftExchangeApplyChange
        {
            add { Events.AddHandler(EventKey_AfterConvertibleGiftExchangeApplyChange, value); }
            remove { Events.RemoveHandler(EventKey_AfterConvertibleGiftExchangeApplyChange, value); }
        }



        internal void ExecuteBeforeConvertibleGiftExchangeApplyEvents(ConvertibleGiftExchangeApply apply, ObjectState state)
        {
            ExecuteConvertibleGiftExchangeApplyEvent(EventKey_BeforeConvertibleGiftExchangeApplyChange, apply, state);
        }
        internal void ExecuteAfterConvertibleGiftExchangeApplyEvents(ConvertibleGiftExchangeApply apply, ObjectState state)
        {
            ExecuteConvertibleGiftExchangeApplyEvent(EventKey_AfterConvertibleGiftExchangeApplyChange, apply, state);
        }
        protected void ExecuteConvertibleGiftExchangeApplyEvent(object eventKey, ConvertibleGiftExchangeApply apply, ObjectState state)
        {
            ConvertibleGiftExchangeApplyEventHandler handler
                = Events[eventKey] as ConvertibleGiftExchangeApplyEventHandler;
            if (handler != null)
            {
                // Gift exchange events always carry the global application ID, not one taken from
                // the apply.
                handler(apply, new GlobalEventArgs(state, ApplicationIDs.Instance().Global()));
            }
        }
        #endregion
    }
}
