#region Using
using System;
using System.Collections;
using System.Collections.Generic;
#endregion

namespace SpaceBuilder.Common
{
     /// <summary>
        /// 收藏事件类型
        /// </summary>
        /// <param name="favorite">收藏</param>
        /// <param name="favoriteItemKey">收藏条目标识</param>
        /// <param name="state">状态</param>
        public delegate void FavoriteEventHandler(Favorite favorite, string favoriteItemKey, ObjectState state);
         /// <summary>
    /// 需过滤处理附件的事件
    /// 如果有一样式对 某附件类型 有特殊转换规则的 那么body 可以在外部被转换的
    /// </summary>
    /// <param name="body">body内容</param>
    /// <param name="applicationID">对应的ApplicationID</param>
    /// <param name="attachments">附件信息</param>
    public delegate void FilterAttachmentInBodyEventHandler(ref String body, int applicationID, IList<Attachment> attachments);
}
