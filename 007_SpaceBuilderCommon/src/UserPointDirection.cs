namespace SpaceBuilder.Common
{
    /// <summary>
    /// Whether a change gives its author the item's points or takes them back.
    /// </summary>
    public enum UserPointDirection
    {
        Increase,
        Decrease
    }
}
