namespace SpaceBuilder.Common
{
    /// <summary>
    /// IDs of the areas in which the site presents content.
    /// </summary>
    public class PresentAreaIDs
    {
        private static readonly PresentAreaIDs instance = new PresentAreaIDs();

        private PresentAreaIDs()
        {
        }

        public static PresentAreaIDs Instance()
        {
            return instance;
        }

        public int Channel()
        {
            return 1;
        }

        /// <summary>
        /// A member's own space.
        /// </summary>
        public int UserDomain()
        {
            return 2;
        }
    }
}
