using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// An error of the site, with its type from ExceptionTypes.
    /// </summary>
    public class SPBException : Exception
    {
        public SPBException(string exceptionType, string message)
            : base(message)
        {
            ExceptionType = exceptionType;
        }

        public string ExceptionType { get; private set; }
    }
}
