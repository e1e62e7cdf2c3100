/*
 * Defines three guestbook post moderation options, stored as 0, 1 and 3.
 */
namespace SpaceBuilder.Common
{
    public enum GuestBookPostModerationTypes
    {
        None = 0,
        Anonymous = 1,
        All = 3,
    }
}
