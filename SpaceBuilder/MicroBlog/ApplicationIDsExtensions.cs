using SpaceBuilder.Common;

namespace SpaceBuilder.MicroBlog
{
    public static class ApplicationIDsExtensions
    {
        /// <summary>
        /// The micro-blog's application ID, as the site's configuration lists it.
        /// </summary>
        public static int MicroBlog(this ApplicationIDs applicationIDs)
        {
            return 131;
        }
    }
}
