/*
 * Private message categories; the values jump from 1 to 6, so they do not form a contiguous range.
 */
namespace SpaceBuilder.Common
{
    public enum PrivateMessageType
    {
        System=0,
        Serve=1,
        Recourse=6,
        Complain=7,
        Advice=8,
        ReportBug=9,
        Impeach=10,
        Common=11
    }
  
}
