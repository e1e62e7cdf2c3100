/*
 * Loads photo event extension modules from the photo configuration and connects them to
 * before/after notifications about photo threads, comments, sections, user tags and point changes.
 * Instance() builds one manager under a lock and reads the eventExtensionModules element child by
 * child. It hands the manager to each added module's Init so the module can subscribe to the
 * public events. Every event keeps its subscribers in one EventHandlerList under a private static
 * key object. Each internal Execute method fetches the delegate for its key and calls it only when
 * one exists, so raising an event nobody subscribed to does nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Linq;
using SpaceBuilder.Common;
using SpaceBuilder.Photo;

namespace SpaceBuilder.Photo
{
    public class PhotoEventManager
    {
        #region private fields
        /// <summary>
        /// Per-instance store holding one combined delegate per key object; the add and remove
        /// accessors below write it and the Execute methods read it.
        /// </summary>
        private EventHandlerList Events = new EventHandlerList();
        /// <summary>
        /// Maps each configured name to its module; the load loop reads and changes it, and nothing
        /// else in this class does.
        /// </summary>
        private Dictionary<string, IPhotoModule> modules = new Dictionary<string, IPhotoModule>();
        #endregion

        #region .ctors
        /// <summary>
        /// Private so that Instance() is the only way to get a manager and modules are always
        /// initialized against it.
        /// </summary>
        private PhotoEventManager() { }
        #endregion

        #region public methods
        #region static
        /// <summary>
        /// Callers get the shared manager from here; the first call also does the module loading,
        /// so configuration errors surface as exceptions from this call.
        /// </summary>
        internal static PhotoEventManager Instance()
        {
            // Unlocked fast path: once _self is set, later calls return it without taking the
            // lock.
            if (_self == null)
            {
                lock (lockObject)
                {
                    // Checked again inside the lock because another thread may have finished
                    // loading while this one waited, and loading twice would run every module's
                    // Init twice.
                    if (_self == null)
                    {
                        // 初始化实例
                        PhotoEventManager manager = new PhotoEventManager();
                        // The instance is stored in _self only once every module is loaded, so
                        // another thread never gets a manager whose modules have not attached
                        // their handlers yet, and a failed load is tried again by the next call.
                        XElement eventModulesElement = PhotoConfiguration.Instance().ApplicationElement.Element(XName.Get("eventExtensionModules"));
                        // Without an eventExtensionModules element no module is loaded and the
                        // manager is still published with no handlers attached.
                        if (eventModulesElement != null)
                        {
                            foreach (XElement element in eventModulesElement.Elements())
                            {
                                if (element.NodeType != XmlNodeType.Comment)
                                {
                                    // Children are applied in document order and unknown element
                                    // names are ignored. For example, add A, add B, remove A
                                    // leaves only B in the dictionary, although A's Init has
                                    // already run.
                                    switch (element.Name.LocalName)
                                    {
                                        case "clear":
                                            // Clear and remove only change the dictionary; any
                                            // handlers a module attached during Init are not
                                            // touched here.
                                            manager.modules.Clear();
                                            break;
                                        case "remove":
                                            // A missing name attribute makes .Value throw;
                                            // removing a name that was never added does nothing.
                                            string removeKey = element.Attribute(XName.Get("name")).Value;
                                            if (manager.modules.ContainsKey(removeKey))
                                                manager.modules.Remove(removeKey);
                                            break;
                                        case "add":
                                            string key = element.Attribute(XName.Get("name")).Value;
                                            string typeName = element.Attribute(XName.Get("type")).Value;
                                            // Type.GetType with only a string returns null when
                                            // the type can't be found, so a type outside the
                                            // calling assembly and mscorlib needs an
                                            // assembly-qualified name.
                                            Type type = Type.GetType(typeName);
                                            if (type == null)
                                                throw new Exception(typeName + " does not exist");

                                            // Activator.CreateInstance needs a public
                                            // parameterless constructor; the 'as' cast turns a
                                            // type that doesn't implement IPhotoModule into null,
                                            // which the next check reports.
                                            IPhotoModule module = Activator.CreateInstance(type) as IPhotoModule;
                                            if (module == null)
                                                throw new Exception(typeName + " does not implement IPhotoModule or is not configured correctly");

                                            // Init gets the unpublished manager plus its own
                                            // configuration element; if Init throws, the module is
                                            // not stored and the exception leaves Instance().
                                            module.Init(manager, element);
                                            // The indexer overwrites an earlier module with the
                                            // same name instead of throwing, but the earlier
                                            // module's Init has already run.
                                            manager.modules[key] = module;
                                            break;
                                    }
                                }
                            }
                        }
                        // Written only after the loop completes; _self is volatile, so threads on
                        // the unlocked fast path see the fully loaded manager.
                        _self = manager;
                    }
                }
            }

            // Returned value is the same object on every successful call.
            return _self;
        }
        #endregion
        #endregion


        #region Event

        /// <summary>
        /// 相片集删除事件
        /// </summary>
        public event PhotoThreadEventHandler BeforePhotoThreadChange
        {
            add
            {
                // AddHandler combines the delegate with any already stored under the key, so
                // subscribing the same delegate twice makes it run twice per raise.
                Events.AddHandler(EventKey_BeforePhotoThreadChange, value);
            }
            remove
            {
                // RemoveHandler drops the last matching subscription; removing a delegate that
                // isn't subscribed leaves the list as it was.
                Events.RemoveHandler(EventKey_BeforePhotoThreadChange, value);
            }
        }
        /// <summary>
        /// 相片集新建或变更事件
        /// </summary>
        public event PhotoThreadEventHandler AfterPhotoThreadChange
        {
            add
            {
                Events.AddHandler(EventKey_AfterPhotoThreadChange, value);
            }
            remove
            {
                Events.RemoveHandler(EventKey_AfterPhotoThreadChange, value);
            }
        }
        /// <summary>
        /// 相片集设置精华事件
        /// </summary>
        public event PhotoThreadEventHandler AfterPhotoThreadSetEssential
        {
            add
            {
                Events.AddHandler(EventKey_AfterPhotoThreadSetEssential, value);
            }
            remove
            {
                Events.RemoveHandler(EventKey_AfterPhotoThreadSetEssential, value);
            }
        }
        /// <summary>
        /// 相片集置顶事件
        /// </summary>
        public event PhotoThreadEventHandler AfterPhotoThreadSetSticky
        {
            add
            {
                Events.AddHandler(EventKey_AfterPhotoThreadSetSticky, value);
            }
            remove
            {
                Events.RemoveHandler(EventKey_AfterPhotoThreadSetSticky, value);
            }
        }
        /// <summary>
        /// 评论发表或被删除时事件
        /// </summary>
        public event PhotoPostEventHandler BeforePhotoCommentChange
        {
            add
            {
                // Comment events are stored under the PhotoPost keys, which the comment Execute
                // methods read as well.
                Events.AddHandler(EventKey_BeforePhotoPostChange, value);
            }
            remove
            {
                Events.RemoveHandler(EventKey_BeforePhotoPostChange, value);
            }
        }
        /// <summary>
        /// 评论发表或被删除时事件
        /// </summary>
        public event PhotoPostEventHandler AfterPhotoCommentChange
        {
            add
            {
                Events.AddHandler(EventKey_AfterPhotoPostChange, value);
            }
            remove
            {
                Events.RemoveHandler(EventKey_AfterPhotoPostChange, value);
            }
        }
        /// <summary>
        /// 相簿更改前引发
        /// </summary>
        public event PhotoSectionEventHandler BeforePhotoSeciontChange
        {
            add
            {
                // Section events use their own key pair; the section Execute methods raise them.
                Events.AddHandler(EventKey_BeforePhotoSectionChange, value);
            }
            remove
            {
                Events.RemoveHandler(EventKey_BeforePhotoSectionChange, value);
            }
        }
        /// <summary>
        /// 相簿发生改变
        /// </summary>
        public event PhotoSectionEventHandler AfterPhotoSeciontChange
        {
            add
            {
                Events.AddHandler(EventKey_AfterPhotoSectionChange, value);
            }
            remove
            {
                Events.RemoveHandler(EventKey_AfterPhotoSectionChange, value);
            }
        }
        /// <summary>
        /// 照片被标记发生更改前引发
        /// </summary>
        public event TagUserInPhotoEventHandler BeforeTagUserInPhotoChange
        {
            add
            {
                Events.AddHandler(EventKey_BeforeTagUserInPhotoChange, value);
            }
            remove
            {
                Events.RemoveHandler(EventKey_BeforeTagUserInPhotoChange, value);
            }
        }
        /// <summary>
        /// 照片被标记发生更改后引发
        /// </summary>
        public event TagUserInPhotoEventHandler AfterTagUserInPhotoChange
        {
            add
            {
                Events.AddHandler(EventKey_AfterTagUserInPhotoChange, value);
            }
            remove
            {
                Events.RemoveHandler(EventKey_AfterTagUserInPhotoChange, value);
            }
        }
        /// <summary>
        /// 照片评论赋分之后 引发
        /// </summary>
        public event PointChangeOfPhotoCommentHandler AfterPhotoCommentPointChange
        {
            add
            {
                // Only ExecutePointChangeOfPhotoCommentEvents raises this event; it has no Before
                // counterpart.
                Events.AddHandler(EventKey_AfterPhotoCommentPointChange, value);
            }
            remove
            {
                Events.RemoveHandler(EventKey_AfterPhotoCommentPointChange, value);
            }
        }
        /// <summary>
        /// 照片赋分之后 引发
        /// </summary>
        public event PointChangeOfPhotoThreadHandler AfterPhotoThreadPointChange
        {
            add
            {
                Events.AddHandler(EventKey_AfterPhotoThreadPointChange, value);
            }
            remove
            {
                Events.RemoveHandler(EventKey_AfterPhotoThreadPointChange, value);
            }
        }
        #endregion
        #region Execute method
        /// <summary>
        /// 执行事件（相簿发生改变前引发）
        /// </summary>
        /// <param name="photoSection"></param>
        /// <param name="state"></param>
        internal void ExecuteBeforePhotoSectionChangeEvents(PhotoSection photoSection, ObjectState state)
        {
            // Raised before a section changes, with the ObjectState passed through unchanged in
            // the event args.
            ExecutePhotoSectionEvent(EventKey_BeforePhotoSectionChange, photoSection, state);
        }
        /// <summary>
        /// 执行事件（相簿发生改变）
        /// </summary>
        internal void ExecuteAfterPhotoSectionChangeEvents(PhotoSection photoSection, ObjectState state)
        {
            // Same dispatch as the Before variant, but it reads the After key, so only After
            // subscribers run.
            ExecutePhotoSectionEvent(EventKey_AfterPhotoSectionChange, photoSection, state);
        }
        #endregion
        #region Execute方法
        /// <summary>
        /// 执行照片主题帖更改事件
        /// </summary>
        /// <param name="photo">帖子对象</param>
        /// <param name="state">对象状态</param>
        internal void ExecuteBeforePhotoThreadChangeEvents(PhotoThread photo, ObjectState state)
        {
            // 执行照片主题帖变更事件
            ExecutePhotoThreadEvent(EventKey_BeforePhotoThreadChange, photo, state);
        }
        /// <summary>
        /// The four thread methods differ only in which key they pass; all of them share
        /// ExecutePhotoThreadEvent and the PhotoThreadEventHandler signature.
        /// </summary>
        internal void ExecuteAfterPhotoThreadChangeEvents(PhotoThread photo, ObjectState state)
        {
            // 执行照片主题帖变更事件
            ExecutePhotoThreadEvent(EventKey_AfterPhotoThreadChange, photo, state);
        }
        /// <summary>
        /// Raised through its own key, so AfterPhotoThreadChange subscribers don't see
        /// essential-flag changes.
        /// </summary>
        internal void ExecuteAfterPhotoThreadSetEssentialEvents(PhotoThread photo, ObjectState state)
        {
            // 执行照片主题帖变更事件
            ExecutePhotoThreadEvent(EventKey_AfterPhotoThreadSetEssential, photo, state);
        }
        /// <summary>
        /// Likewise kept apart from the general After key, so only AfterPhotoThreadSetSticky
        /// subscribers run.
        /// </summary>
        internal void ExecuteAfterPhotoThreadSetStickyEvents(PhotoThread photo, ObjectState state)
        {
            // 执行照片主题帖变更事件
            ExecutePhotoThreadEvent(EventKey_AfterPhotoThreadSetSticky, photo, state);
        }
        /// <summary>
        /// 执行照片主题帖更改事件的方法
        /// </summary>
        /// <param name="EventKey">事件关键字</param>
        /// <param name="photo">帖子对象</param>
        /// <param name="state">对象状态</param>
        protected void ExecutePhotoThreadEvent(object EventKey, PhotoThread photo, ObjectState state)
        {
            // 获取处理方法
            PhotoThreadEventHandler eventHandler = Events[EventKey] as PhotoThreadEventHandler;
            // 若有处理方法
            if (eventHandler != null)
            {
                // 执行处理方法
                eventHandler(photo, new GlobalEventArgs(state, ApplicationIDs.Instance().Photo()));
            }
        }
        #endregion

        #region 照片评论
        /// <summary>
        /// 执行照片评论更改事件
        /// </summary>
        internal void ExecuteBeforePhotoCommentChangeEvents(PhotoComment photoComment, ObjectState state)
        {
            // Passes the comment and state on; handlers run in the order they subscribed, and an
            // exception in one stops the rest and reaches the caller.
            ExecutePhotoCommentEvent(EventKey_BeforePhotoPostChange, photoComment, state);
        }
        /// <summary>
        /// 执行照片评论更改事件
        /// </summary>
        internal void ExecuteAfterPhotoCommentChangeEvents(PhotoComment photoComment, ObjectState state)
        {
            // Reads the After comment key, so BeforePhotoCommentChange subscribers are not called
            // here.
            ExecutePhotoCommentEvent(EventKey_AfterPhotoPostChange, photoComment, state);
        }
        /// <summary>
        /// 执行照片评论更改事件的方法
        /// </summary>
        /// <param name="eventKey">事件关键字</param>
        /// <param name="photoComment">评论对象</param>
        /// <param name="state">对象状态</param>
        protected void ExecutePhotoCommentEvent(object eventKey, PhotoComment photoComment, ObjectState state)
        {
            // 获取处理方法
            PhotoPostEventHandler eventHandler = Events[eventKey] as PhotoPostEventHandler;
            // 若有处理方法
            if (eventHandler != null)
            {
                // 执行处理方法
                eventHandler(photoComment, new GlobalEventArgs(state, ApplicationIDs.Instance().Photo()));
            }
        }

        #endregion
        /// <summary>
        /// 执行相簿更改事件的方法
        /// </summary>
        /// <param name="eventKey">事件关键字</param>
        /// <param name="photoSection">照片集对象</param>
        /// <param name="state">对象状态</param>
        protected void ExecutePhotoSectionEvent(object eventKey, PhotoSection photoSection, ObjectState state)
        {
            // 获取处理方法
            PhotoSectionEventHandler eventHandler = Events[eventKey] as PhotoSectionEventHandler;
            // 若有处理方法
            if (eventHandler != null)
            {
                // 执行处理方法
                eventHandler(photoSection, new GlobalEventArgs(state, ApplicationIDs.Instance().Photo()));
            }
        }

        /// <summary>
        /// 执行事件（照片被标记发生更改前引发）
        /// </summary>
        internal void ExecuteBeforeTagUserInPhotoChangeEvents(TagUserInPhoto tagUserInPhoto, ObjectState state)
        {
            // Runs before a user tag on a photo changes; the tag object goes to the handlers as
            // the sender argument.
            ExecuteTagUserInPhotoEvent(EventKey_BeforeTagUserInPhotoChange, tagUserInPhoto, state);
        }
        /// <summary>
        /// 执行事件（照片被标记发生更改后引发）
        /// </summary>
        internal void ExecuteAfterTagUserInPhotoChangeEvents(TagUserInPhoto tagUserInPhoto, ObjectState state)
        {
            // Same path as the Before variant, but through the After tag key.
            ExecuteTagUserInPhotoEvent(EventKey_AfterTagUserInPhotoChange, tagUserInPhoto, state);
        }

        /// <summary>
        /// 执行照片标签更改事件的方法
        /// </summary>
        /// <param name="eventKey">事件关键字</param>
        /// <param name="tagUserInPhoto">照片标记对象</param>
        /// <param name="state">对象状态</param>
        protected void ExecuteTagUserInPhotoEvent(object eventKey, TagUserInPhoto tagUserInPhoto, ObjectState state)
        {
            // 获取处理方法
            TagUserInPhotoEventHandler eventHandler = Events[eventKey] as TagUserInPhotoEventHandler;
            // 若有处理方法
            if (eventHandler != null)
            {
                // 执行处理方法
                eventHandler(tagUserInPhoto, new GlobalEventArgs(state, ApplicationIDs.Instance().Photo()));
            }
        }

        /// <summary>
        /// 执行照片评论赋分事件的方法
        /// </summary>
        /// <param name="eventKey">事件关键字</param>
        /// <param name="photoComment">评论对象</param>
        /// <param name="state">对象状态</param>
        protected void ExecutePointChangeOfPhotoCommentEvents(object eventKey, PhotoComment photoComment, ObjectState state, UserPointDirection userPointDirection)
        {
            // 获取处理方法
            PointChangeOfPhotoCommentHandler eventHandler = Events[eventKey] as PointChangeOfPhotoCommentHandler;
            // 若有处理方法
            if (eventHandler != null)
            {
                // 执行处理方法
                eventHandler(photoComment, new GlobalEventArgs(state, ApplicationIDs.Instance().Photo()), userPointDirection);
            }
        }
        /// <summary>
        /// 执行照片评论赋分事件
        /// </summary>
        internal void ExecutePointChangeOfPhotoCommentEvents(PhotoComment photoComment, ObjectState state, UserPointDirection userPointDirection)
        {
            // Unlike the plain change events, the handler gets the point direction as a third
            // argument next to the usual GlobalEventArgs.
            ExecutePointChangeOfPhotoCommentEvents(EventKey_AfterPhotoCommentPointChange, photoComment, state, userPointDirection);
        }
        /// <summary>
        /// Same lookup as the other dispatchers; the 'as' cast yields null for a missing key, so no
        /// handler runs and nothing is thrown.
        /// </summary>
        protected void ExecutePointChangeOfPhotoThreadEvents(object eventKey, PhotoThread photoThread, ObjectState state, UserPointDirection userPointDirection)
        {
            // 获取处理方法
            PointChangeOfPhotoThreadHandler eventHandler = Events[eventKey] as PointChangeOfPhotoThreadHandler;
            // 若有处理方法
            if (eventHandler != null)
            {
                // 执行处理方法
                eventHandler(photoThread, new GlobalEventArgs(state, ApplicationIDs.Instance().Photo()), userPointDirection);
            }
        }
        /// <summary>
        /// 执行照片赋分事件
        /// </summary>
        internal void ExecutePointChangeOfPhotoThreadEvents(PhotoThread photoThread, ObjectState state, UserPointDirection userPointDirection)
        {
            // Thread point changes use their own key and handler type, separate from the comment
            // point event.
            ExecutePointChangeOfPhotoThreadEvents(EventKey_AfterPhotoThreadPointChange, photoThread, state, userPointDirection);
        }
        #region fields
        // 定义照片主题帖变更事件关键字
        private static object EventKey_BeforePhotoThreadChange = new object();
        /// <summary>
        /// Key objects are compared only by reference, so every event needs its own instance;
        /// sharing one would merge two events' subscribers.
        /// </summary>
        private static object EventKey_AfterPhotoThreadChange = new object();
        private static object EventKey_AfterPhotoThreadSetEssential = new object();
        private static object EventKey_AfterPhotoThreadSetSticky = new object();
        // 定义照片评论变更事件关键字
        private static object EventKey_BeforePhotoPostChange = new object();
        /// <summary>
        /// Shared by the AfterPhotoCommentChange accessors and
        /// ExecuteAfterPhotoCommentChangeEvents.
        /// </summary>
        private static object EventKey_AfterPhotoPostChange = new object();
        // 定义照片集变更事件关键字
        private static object EventKey_BeforePhotoSectionChange = new object();
        /// <summary>
        /// Static keys are shared by all managers, while each manager has its own EventHandlerList.
        /// </summary>
        private static object EventKey_AfterPhotoSectionChange = new object();
        // 定义照片被标记变更事件关键字
        private static object EventKey_BeforeTagUserInPhotoChange = new object();
        /// <summary>
        /// Read only by the After tag accessors and ExecuteAfterTagUserInPhotoChangeEvents.
        /// </summary>
        private static object EventKey_AfterTagUserInPhotoChange = new object();

        // 定义赋分事件关键字
        private static object EventKey_AfterPhotoThreadPointChange = new object();
        /// <summary>
        /// Read only by the AfterPhotoCommentPointChange accessors and its Execute method.
        /// </summary>
        private static object EventKey_AfterPhotoCommentPointChange = new object();
        /// <summary>
        /// Stays null until an Instance() call has loaded every module. After that it never
        /// changes, so the module set is fixed for the life of the application domain.
        /// </summary>
        private static volatile PhotoEventManager _self = null;
        /// <summary>
        /// Guards only the one-time construction in Instance(); the event accessors and Execute
        /// methods don't take it.
        /// </summary>
        private static readonly object lockObject = new object();
        #endregion
    }
}
