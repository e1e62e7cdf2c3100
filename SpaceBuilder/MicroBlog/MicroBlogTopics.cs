using SpaceBuilder.Common;

namespace SpaceBuilder.MicroBlog
{
    /// <summary>
    /// The topics that posts name, kept in the database. A topic's logo is the file
    /// "{TopicID}.jpg" of the file storage StorageProviderName.
    /// </summary>
    public static class MicroBlogTopics
    {
        /// <summary>
        /// The file storage that keeps the topics' logos.
        /// </summary>
        public static readonly string StorageProviderName = "MicroBlogTopicLogoStorage";

        /// <summary>
        /// The ID of the topic with this text (in any letter case), or 0.
        /// </summary>
        public static int GetTopicIDByTopic(string topic)
        {
            return MicroBlogDataProvider.Instance().GetTopicIDByTopic(topic);
        }

        /// <summary>
        /// Stores the topic unless one with its text is stored; topic.TopicID is the stored
        /// topic's ID afterwards.
        /// </summary>
        public static void CreateTopic(MicroBlogTopic topic)
        {
            MicroBlogDataProvider.Instance().CreateTopic(topic);
        }

        /// <summary>
        /// The URL of the topic's logo where it lies in the storage.
        /// </summary>
        public static string GetTopicPhotoDirectlyUrl(MicroBlogTopic topic)
        {
            return FileStorageProvider.Instance(StorageProviderName).GetDirectlyUrl(string.Empty, topic.TopicID + ".jpg");
        }
    }
}
