/*
 * Entry points for raising friendship events. Each forwards to the FriendEventManager singleton,
 * whose first Instance() call loads the configured modules before any handler runs.
 */
namespace SpaceBuilder.Common
{
    /// <summary>
    /// Raises the friendship events of FriendEventManager.
    /// </summary>
    public static class FriendEvents
    {
        public static void BeforeFriendChange(Friend friend, ObjectState state)
        {
            FriendEventManager.Instance().ExecuteBeforeFriendChange(friend, state);
        }

        public static void AfterFriendChange(Friend friend, ObjectState state)
        {
            FriendEventManager.Instance().ExecuteAfterFriendChange(friend, state);
        }
    }
}
