/*
 * Holds the microblog index field names, one public static readonly string per field, each set to
 * text identical to its member name, so callers can refer to a field name through one member
 * instead of repeating the literal.
 */
namespace SpaceBuilder.LuceneSearch
{
    public class MicroBlogIndexFields
    {
        public static readonly string ThreadID = "ThreadID";
        public static readonly string UserID = "UserID";
        public static readonly string Author = "Author";
        public static readonly string Body = "Body";
        public static readonly string LinkBody = "LinkBody";
        public static readonly string HasPhoto = "HasPhoto";
        public static readonly string HasVideo = "HasVideo";
        public static readonly string HasMusic = "HasMusic";
        public static readonly string DateCreated = "DateCreated";
        public static readonly string PlayUrl = "PlayUrl";
        public static readonly string ThumbnailUrl = "ThumbnailUrl";
        public static readonly string OriginalThreadID = "OriginalThreadID";
    }
}
