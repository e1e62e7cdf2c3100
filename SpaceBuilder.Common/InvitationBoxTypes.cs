/*
 * Names the two invitation boxes: Inbox is 1 and Outbox is 2.
 */
namespace SpaceBuilder.Common
{
    public enum InvitationBoxTypes
    {
       Inbox=1,
       Outbox=2
    }
}
