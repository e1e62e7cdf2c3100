/*
 * Declares sort keys for friends and favorite users; both enums give CreateDate the value 21.
 */
namespace SpaceBuilder.Common
{
    /// <summary>
    /// 排序依据
    /// </summary>
    public enum SortFriendsBy
    {
        CreateDate = 21,
        Friendliness = 31,
        LastActivity = 41,  
    }

    public enum SortFavoriteUsersBy
    {
        CreateDate = 21
    }

   
}
