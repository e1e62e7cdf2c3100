namespace SpaceBuilder.Common
{
    /// <summary>
    /// How a password is stored.
    /// </summary>
    public enum UserPasswordFormats
    {
        /// <summary>
        /// SHA-256 hash of the salted password.
        /// </summary>
        SHA256 = 1
    }
}
