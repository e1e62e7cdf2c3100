/*
 * Sort keys for site categories: display order, cumulative item count or item count.
 */
namespace SpaceBuilder.Common
{
    public enum SiteCategorySortBy
    {
        DisplayOrder=1,
        CumulateItemCount=2,
        ItemCount = 3,
    }
}
