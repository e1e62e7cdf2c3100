using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The arguments of the site's events: what happened and in which application.
    /// </summary>
    public class GlobalEventArgs : EventArgs
    {
        public GlobalEventArgs()
        {
        }

        public GlobalEventArgs(ObjectState state, int applicationID)
        {
            State = state;
            ApplicationID = applicationID;
        }

        public ObjectState State { get; private set; }

        public int ApplicationID { get; private set; }
    }
}
