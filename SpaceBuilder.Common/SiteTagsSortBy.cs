/*
 * Sort keys for site tags, numbered 0 to 3: LastModified, ItemCount, UserCount and NameRank.
 */
namespace SpaceBuilder.Common
{
    public enum SiteTagsSortBy
    {
        LastModified=0,
        ItemCount=1,
        UserCount=2,
        NameRank=3
    }
}
