/*
 * Names the two private message boxes: Inbox is 1 and Outbox is 2.
 */
namespace SpaceBuilder.Common
{
    public enum PrivateMessageBoxType
    {
        Inbox = 1,
        Outbox = 2
    }
}
