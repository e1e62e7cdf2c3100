/*
 * WCF contract shared by client and service; its single operation is exposed remotely.
 */
using System.ServiceModel;

namespace SpaceBuilder.Blog.Advanced.WCF {
    [ServiceContract]
    public interface IAttachmentManage {

        [OperationContract]
        void ToggleTemporaryAttachmentsForBlog(int threadID, int userID, int? ownerID);
    }
}
