/*
 * Sort orders for full-text photo queries; Relevance is value zero, the enum default.
 */
namespace SpaceBuilder.Photo
{
    public enum FullTextQueryPhotosSortBy
    {
        Relevance,
        DateCreated
    }
}
