/*
 * Server side of the contract: each call goes unchanged to the shared ForumAttachmentManager
 * instance.
 */
using SpaceBuilder.Common;

namespace SpaceBuilder.Forum.Advanced.WCF {
	public class AttachmentManageService : IAttachmentManage {

		public void ToggleTemporaryAttachmentsForForum(int threadID, int userID, int? ownerID) {
			ForumAttachmentManager.Instance().ToggleTemporaryAttachments(threadID, userID, ownerID);
		}

	}

}
