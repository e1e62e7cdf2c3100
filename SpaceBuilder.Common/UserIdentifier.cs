using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The names by which a user is known on the site.
    /// </summary>
    [Serializable]
    public class UserIdentifier
    {
        public string UserName { get; set; }

        /// <summary>
        /// The user's real or usual name, as the user gives it.
        /// </summary>
        public string CommonName { get; set; }

        public string NickName { get; set; }

        /// <summary>
        /// The private e-mail address the user signed up with.
        /// </summary>
        public string Email { get; set; }
    }
}
