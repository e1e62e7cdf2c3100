/*
 * Sort keys for user categories: MostRecentUpdateDate is 0 and PhotoCount is 1.
 */
namespace SpaceBuilder.Common
{
    public enum UserCategorySortBy
    {
        MostRecentUpdateDate = 0,
        PhotoCount = 1
    }
}
