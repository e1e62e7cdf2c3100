using System;

namespace SpaceBuilder.MicroBlog
{
    /// <summary>
    /// A topic that posts name as #topic#.
    /// </summary>
    [Serializable]
    public class MicroBlogTopic
    {
        public int TopicID { get; set; }

        /// <summary>
        /// The topic's text, without the '#' marks.
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// The member who first named the topic.
        /// </summary>
        public int UserID { get; set; }
    }
}
