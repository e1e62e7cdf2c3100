namespace SpaceBuilder.Common
{
    /// <summary>
    /// A member is deleted; his content goes to the member named reassignUserName, or is deleted
    /// when it is empty.
    /// </summary>
    public delegate void UserDeleteEventHandler(User user, string reassignUserName);
}
