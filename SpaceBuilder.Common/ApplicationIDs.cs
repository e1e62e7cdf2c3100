namespace SpaceBuilder.Common
{
    /// <summary>
    /// IDs of the site's applications. Each application adds its own ID as an extension method.
    /// </summary>
    public class ApplicationIDs
    {
        private static readonly ApplicationIDs instance = new ApplicationIDs();

        private ApplicationIDs()
        {
        }

        public static ApplicationIDs Instance()
        {
            return instance;
        }

        public int Global()
        {
            return 0;
        }

        public int User()
        {
            return 1;
        }
    }
}
