/*
 * WCF contract shared by client proxy and service, with one operation.
 */
using System.ServiceModel;  

namespace SpaceBuilder.Forum.Advanced.WCF {
	[ServiceContract()]
	public interface IAttachmentManage {

		[OperationContract]
		void ToggleTemporaryAttachmentsForForum(int threadID, int userID, int? ownerID);

	}
}
