using System.Xml.Linq;

namespace SpaceBuilder.Vote
{
    /// <summary>
    /// 占位接口
    /// </summary>
    public interface IVoteModule
    {
        /// <summary>
        /// 初始化方法
        /// </summary>
        /// <param name="em">投票事件管理类</param>
        /// <param name="xElement">配置文件</param>
        void Init(VoteEventManager em, XElement xElement);
    }
}
