/*
 * Extends NoticeItemKeys with the fixed key string used for new-vote-comment notices.
 */
namespace SpaceBuilder.Vote
{
    public static class NoticeItemKeysExtensions
    {
        public static string NewVoteComment(this SpaceBuilder.Common.NoticeItemKeys noticeItemKeys)
        {
            return "NewVoteComment";
        }
    }
}
