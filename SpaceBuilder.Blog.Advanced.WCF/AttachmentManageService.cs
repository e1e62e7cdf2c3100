/*
 * Server side of the WCF contract, passing each call with its arguments unchanged to the blog
 * attachment manager instance.
 */
using System.ServiceModel;

using SpaceBuilder.Common;
using SpaceBuilder.Managers;

namespace SpaceBuilder.Blog.Advanced.WCF {
    public class AttachmentManageService : IAttachmentManage {

        public void ToggleTemporaryAttachmentsForBlog(int threadID, int userID, int? ownerID) {
            BlogAttachmentManager.Instance().ToggleTemporaryAttachments(threadID, userID, ownerID);
        }
    }
}
