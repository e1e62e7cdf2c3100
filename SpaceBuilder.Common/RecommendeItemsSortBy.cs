/*
 * Sort keys for recommended items: DisplayOrder is 1 and CreateDate is 2.
 */
namespace SpaceBuilder.Common
{
    public enum RecommendeItemsSortBy
    {
       DisplayOrder=1,
       CreateDate=2
    }

}
