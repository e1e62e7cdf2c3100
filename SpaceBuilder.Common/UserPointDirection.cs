namespace SpaceBuilder.Common
{
    /// <summary>
    /// Whether a change of content earns its author points or takes them back.
    /// </summary>
    public enum UserPointDirection
    {
        Increase,

        Decrease
    }
}
