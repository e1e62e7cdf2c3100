namespace SpaceBuilder.Common
{
    /// <summary>
    /// Whether a change gives users points or takes them back.
    /// </summary>
    public enum UserPointDirection
    {
        Increase,
        Decrease
    }
}
