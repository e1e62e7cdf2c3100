namespace SpaceBuilder.Common
{
    /// <summary>
    /// The processor the modules hand their notices to. Each notice is kept as an in-site notice
    /// for its receiver.
    /// </summary>
    public class NoticeProcessorFactory : INoticeProcessor
    {
        private static readonly NoticeProcessorFactory _instance = new NoticeProcessorFactory();

        private NoticeProcessorFactory()
        { }

        public static NoticeProcessorFactory Instance()
        {
            return _instance;
        }

        public void ProcessNotice(NoticeRecord noticeRecord)
        {
            InstationNotices.CreateInstationNoticeRecord(new InstationNoticeRecord(noticeRecord));
        }
    }
}
