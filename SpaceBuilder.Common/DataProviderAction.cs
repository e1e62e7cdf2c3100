namespace SpaceBuilder.Common
{
    /// <summary>
    /// What a data provider's write does; passed to the stored procedures as @Action.
    /// </summary>
    public enum DataProviderAction
    {
        Create = 0,
        Update = 1,
        Delete = 2
    }
}
