namespace SpaceBuilder.Common
{
    /// <summary>
    /// Which way a member's points go for something he did or that happened to his content.
    /// </summary>
    public enum UserPointDirection
    {
        Increase,
        Decrease,
        Equal
    }
}
