namespace SpaceBuilder.Common
{
    /// <summary>
    /// The types of SPBException, called as ExceptionTypes.Instance().X(); parts add their own
    /// through extension methods.
    /// </summary>
    public class ExceptionTypes
    {
        private static readonly ExceptionTypes instance = new ExceptionTypes();

        private ExceptionTypes()
        {
        }

        public static ExceptionTypes Instance()
        {
            return instance;
        }

        public string UnknownError()
        {
            return "UnknownError";
        }

        /// <summary>
        /// A data provider could not reach its store.
        /// </summary>
        public string DataProvider()
        {
            return "DataProvider";
        }

        /// <summary>
        /// A client posted again before the site's posting interval had passed.
        /// </summary>
        public string PostTooFrequently()
        {
            return "PostTooFrequently";
        }
    }
}
