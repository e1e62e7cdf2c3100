namespace SpaceBuilder.Common
{
    /// <summary>
    /// What happened to the object an event is about.
    /// </summary>
    public enum ObjectState
    {
        None,
        Create,
        Update,
        Delete
    }
}
