namespace SpaceBuilder.Photo
{
    /// <summary>
    /// Ascending or descending.
    /// </summary>
    public enum SortOrder
    {
        Asc,
        Desc
    }
}
