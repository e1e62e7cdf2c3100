/*
 * Contract for a handler that takes a single NoticeRecord and processes it.
 */
namespace SpaceBuilder.Common
{
    public interface INoticeProcessor
    {
        //处理通知
        void ProcessNotice(NoticeRecord noticeRecord);
    }
}
