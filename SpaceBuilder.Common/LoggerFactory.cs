namespace SpaceBuilder.Common
{
    /// <summary>
    /// Hands out the site's logger.
    /// </summary>
    public static class LoggerFactory
    {
        private static readonly Logger logger = new Logger();

        public static Logger GetLogger()
        {
            return logger;
        }
    }
}
