/*
 * Collects subscribers for vote thread, vote record, vote comment and point-change events in one
 * process-wide instance, and raises those events for code in the vote assembly. Instance builds
 * that instance once. It reads module entries from the vote configuration's eventExtensionModules
 * element and lets each module subscribe during Init. The internal Execute methods look up the
 * combined delegate stored under an event's key and call it with a GlobalEventArgs that carries
 * the object state and the vote application ID. A handler sees only the Execute calls made after
 * it subscribed, and Instance attaches the configured modules before returning.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using SpaceBuilder.Common;

namespace SpaceBuilder.Vote
{
    public sealed class VoteEventManager
    {
        /// <summary>
        /// One EventHandlerList holds the delegates for every event, keyed by the static objects
        /// below. AddHandler combines delegates under a key, so raising a key calls all of its
        /// subscribers.
        /// </summary>
        private System.ComponentModel.EventHandlerList Events = new System.ComponentModel.EventHandlerList();
        /// <summary>
        /// Modules are keyed by their configured name, and an add with an existing name replaces
        /// the entry. The clear and remove entries only drop items from this dictionary; they do
        /// not undo subscriptions that an earlier module's Init already made.
        /// </summary>
        private Dictionary<string, IVoteModule> modules = new Dictionary<string, IVoteModule>();

        /// <summary>
        /// The field is volatile so that the unlocked null check in Instance reads the fully built
        /// object once _self is written.
        /// </summary>
        private static volatile VoteEventManager _self = null;
        private static readonly object lockObject = new object();

        /// <summary>
        /// The constructor is private, so instances come only from Instance.
        /// </summary>
        private VoteEventManager()
        {
        }

        /// <summary>
        /// Builds the instance on first call and runs each module's Init once. _self is assigned
        /// only once every module has loaded, so no other thread gets a half-built instance, and
        /// if a module fails, the next call builds the instance again.
        /// </summary>
        internal static VoteEventManager Instance()
        {
            if (_self == null)
            {
                lock (lockObject)
                {
                    if (_self == null)
                    {
                        VoteEventManager self = new VoteEventManager();
                        // Children are processed in document order, so a clear removes everything
                        // added above it. For example, add A, clear, add B leaves only B in
                        // modules (though A's subscriptions remain).
                        var element = VoteConfiguration.Instance().ApplicationElement.Element("eventExtensionModules");
                        if (element != null)
                        {
                            foreach (var xe in element.Elements())
                            {
                                if (xe.NodeType != XmlNodeType.Comment)
                                {
                                    // Elements with any other name are skipped.
                                    switch (xe.Name.LocalName)
                                    {
                                        case "clear":
                                            self.modules.Clear();
                                            break;
                                        case "remove":
                                            // Both remove and add read a name attribute. Removing
                                            // a name that was never added does nothing.
                                            var removeName = xe.Attribute("name").Value;
                                            if (self.modules.ContainsKey(removeName)) self.modules.Remove(removeName);
                                            break;
                                        case "add":
                                            var addName = xe.Attribute("name").Value;
                                            var typeName = xe.Attribute("type").Value;
                                            // Type.GetType finds types only in the calling
                                            // assembly or mscorlib unless the name is
                                            // assembly-qualified. It returns null otherwise, and
                                            // that throws here, leaving _self null so the next
                                            // call retries.
                                            var type = Type.GetType(typeName);
                                            if (type == null) throw new Exception(typeName + " does not exist");
                                            // CreateInstance needs a public parameterless
                                            // constructor, and the as cast yields null for a type
                                            // that does not implement IVoteModule.
                                            var module = Activator.CreateInstance(type) as IVoteModule;
                                            if (module == null) throw new Exception(typeName + " does not implement IVoteModule or is not configured correctly");
                                            // Init gets the half-built singleton so the module can
                                            // subscribe to events. It must not call Instance(),
                                            // which would start building another instance.
                                            module.Init(self, xe);
                                            self.modules[addName] = module;
                                            break;
                                    }
                                }
                            }
                        }
                        _self = self;
                    }
                }

            }
            return _self;
        }


        #region EventHandle
        /// <summary>
        /// Each key is a distinct object compared only by identity, which gives every event its own
        /// slot in Events even when two events share a delegate type.
        /// </summary>
        static object EventKey_BeforeVoteThreadChange = new object();
        static object EventKey_AfterVoteThreadChange = new object();
        static object EventKey_BeforeVoteChange = new object();
        static object EventKey_AfterVoteChange = new object();
        static object EventKey_BeforeVoteCommentChange = new object();
        static object EventKey_AfterVoteCommentChange = new object();
        static object EventKey_AfterPointChangeOfVoteThread = new object();
        static object EventKey_AfterPointChangeOfVoteComment = new object();


        public event VoteThreadEventHandler BeforeVoteThreadChange
        {
            add { Events.AddHandler(EventKey_BeforeVoteThreadChange, value); }
            remove { Events.RemoveHandler(EventKey_BeforeVoteThreadChange, value); }
        }
        public event VoteThreadEventHandler AfterVoteThreadChange
        {
            add { Events.AddHandler(EventKey_AfterVoteThreadChange, value); }
            remove { Events.RemoveHandler(EventKey_AfterVoteThreadChange, value); }
        }

        public event VoteEventHandler BeforeVoteChange
        {
            add { Events.AddHandler(EventKey_BeforeVoteChange, value); }
            remove { Events.RemoveHandler(EventKey_BeforeVoteChange, value); }
        }
        public event VoteEventHandler AfterVoteChange
        {
            add { Events.AddHandler(EventKey_AfterVoteChange, value); }
            remove { Events.RemoveHandler(EventKey_AfterVoteChange, value); }
        }

        public event VoteCommentEventHandler BeforeVoteCommentChange
        {
            add { Events.AddHandler(EventKey_BeforeVoteCommentChange, value); }
            remove { Events.RemoveHandler(EventKey_BeforeVoteCommentChange, value); }
        }
        public event VoteCommentEventHandler AfterVoteCommentChange
        {
            add { Events.AddHandler(EventKey_AfterVoteCommentChange, value); }
            remove { Events.RemoveHandler(EventKey_AfterVoteCommentChange, value); }
        }

        public event PointChangeOfVoteThreadHandler AfterPointChangeOfVoteThread
        {
            add { Events.AddHandler(EventKey_AfterPointChangeOfVoteThread, value); }
            remove { Events.RemoveHandler(EventKey_AfterPointChangeOfVoteThread, value); }
        }

        public event PointChangeOfVoteCommentHandler AfterPointChangeOfVoteComment
        {
            add { Events.AddHandler(EventKey_AfterPointChangeOfVoteComment, value); }
            remove { Events.RemoveHandler(EventKey_AfterPointChangeOfVoteComment, value); }
        }

        #endregion


        #region VoteThread
        /// <summary>
        /// Before and After use separate keys, so a handler subscribed to one never runs for the
        /// other. The caller chooses the moment by which method it calls.
        /// </summary>
        internal void ExecuteBeforeVoteThreadChangeEvents(VoteThread voteThread, ObjectState state)
        {
            this.ExecuteVoteThreadEvent(EventKey_BeforeVoteThreadChange, voteThread, state);
        }

        internal void ExecuteAfterVoteThreadChangeEvents(VoteThread voteThread, ObjectState state)
        {
            this.ExecuteVoteThreadEvent(EventKey_AfterVoteThreadChange, voteThread, state);
        }

        private void ExecuteVoteThreadEvent(object EventKey, VoteThread voteThread, ObjectState state)
        {

            // Events[key] is null when nobody has subscribed, so raising an event with no handlers
            // does nothing.
            VoteThreadEventHandler handler = Events[EventKey] as VoteThreadEventHandler;
            if (handler != null)
            {
                // Handlers run synchronously on the caller's thread in subscription order. An
                // exception from one handler skips the remaining handlers and propagates to
                // whoever called Execute.
                handler(voteThread, new GlobalEventArgs(state, ApplicationIDs.Instance().Vote()));
            }

        }
        #endregion

        #region VoteRecord
        /// <summary>
        /// The records list is passed to handlers as is, so a handler sees, and can alter, the
        /// caller's own list.
        /// </summary>
        internal void ExecuteBeforeVoteChangeEvents(IList<VoteRecord> records, VoteThread thread)
        {
            this.ExecuteVoteEvent(EventKey_BeforeVoteChange, records, thread);
        }

        internal void ExecuteAfterVoteChangeEvents(IList<VoteRecord> records, VoteThread thread)
        {
            this.ExecuteVoteEvent(EventKey_AfterVoteChange, records, thread);
        }

        private void ExecuteVoteEvent(object EventKey, IList<VoteRecord> records, VoteThread thread)
        {

            VoteEventHandler handler = Events[EventKey] as VoteEventHandler;
            if (handler != null)
            {
                // Vote events carry no caller state; ObjectState.None is always passed.
                handler(records, thread, new GlobalEventArgs(ObjectState.None, ApplicationIDs.Instance().Vote()));
            }

        }
        #endregion

        #region VoteComment
        /// <summary>
        /// The comment and its thread are passed separately, so handlers do not have to look up the
        /// thread themselves.
        /// </summary>
        internal void ExecuteBeforeVoteCommentChangeEvents(VoteComment votePost, VoteThread thread, ObjectState state)
        {
            this.ExecuteVoteCommentEvent(EventKey_BeforeVoteCommentChange, votePost, thread, state);
        }
        internal void ExecuteAfterVoteCommentChangeEvents(VoteComment votePost, VoteThread thread, ObjectState state)
        {
            this.ExecuteVoteCommentEvent(EventKey_AfterVoteCommentChange, votePost, thread, state);
        }

        private void ExecuteVoteCommentEvent(object eventKey, VoteComment votePost, VoteThread thread, ObjectState state)
        {
            VoteCommentEventHandler handler = Events[eventKey] as VoteCommentEventHandler;
            if (handler != null)
            {
                handler(votePost, thread, new GlobalEventArgs(state, ApplicationIDs.Instance().Vote()));
            }
        }
        #endregion

        #region Point
        /// <summary>
        /// Only an After event exists for point changes. The direction value reaches handlers
        /// unchanged, alongside the state.
        /// </summary>
        internal void ExecutePointChangeOfVoteThreadEvents(VoteThread voteThread, ObjectState state, UserPointDirection userPointDirection)
        {
            this.ExecutePointChangeOfVoteThreadEvent(EventKey_AfterPointChangeOfVoteThread, voteThread, state,
                                                     userPointDirection);
        }
        protected void ExecutePointChangeOfVoteThreadEvent(object eventKey, VoteThread voteThread, ObjectState state, UserPointDirection userPointDirection)
        {
            PointChangeOfVoteThreadHandler handler = Events[eventKey] as PointChangeOfVoteThreadHandler;
            if (handler != null)
            {
                handler(voteThread, new GlobalEventArgs(state, ApplicationIDs.Instance().Vote()), userPointDirection);
            }
        }


        /// <summary>
        /// This works the same way as the thread point event, but under its own key and delegate
        /// type.
        /// </summary>
        internal void ExecutePointChangeOfVoteCommentEvents(VoteComment comment, ObjectState state, UserPointDirection userPointDirection)
        {
            this.ExecutePointChangeOfVoteCommentEvent(EventKey_AfterPointChangeOfVoteComment, comment, state,
                                                      userPointDirection);
        }
        protected void ExecutePointChangeOfVoteCommentEvent(object eventKey, VoteComment comment, ObjectState state, UserPointDirection userPointDirection)
        {
            PointChangeOfVoteCommentHandler handler = Events[eventKey] as PointChangeOfVoteCommentHandler;
            if (handler != null)
            {
                handler(comment, new GlobalEventArgs(state, ApplicationIDs.Instance().Vote()), userPointDirection);
            }
        }
        #endregion

    }
}
