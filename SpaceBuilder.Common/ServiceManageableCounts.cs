/*
 * Keys for six manageable counts, numbered without gaps from PendingPersonUserCount at 0 to
 * UserGuestbookCount at 5.
 */
namespace SpaceBuilder.Common
{
    public enum ServiceManageableCounts
    {
        PendingPersonUserCount = 0,
        PendingCompanyUserCount = 1,
        ImpeachMessageCount = 2,
        PendingConvertibleGiftExchangeApplyCount = 3,
        NoReadMessageCount = 4,
        UserGuestbookCount = 5//好友留言ListBox的无权限的
    }
}
