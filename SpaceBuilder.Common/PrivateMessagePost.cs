using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A reply in a private message thread.
    /// </summary>
    [Serializable]
    public class PrivateMessagePost
    {
        public int PostID { get; set; }

        /// <summary>
        /// The thread replied to.
        /// </summary>
        public int ThreadID { get; set; }

        /// <summary>
        /// The replier.
        /// </summary>
        public int UserID { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime PostDate { get; set; }
    }
}
