/*
 * Server side of the contract: the call is delegated, with the same arguments, to the instance
 * returned by NewsAttachmentManager.Instance().
 */
using System.ServiceModel;
using System.ServiceModel.Activation;
using SpaceBuilder.Common;


namespace SpaceBuilder.News.Advanced.WCF
{
    public class AttachmentManageService : IAttachmentManage
    {
        public void ToggleTemporaryAttachmentsForNews(int threadID, int userID, int? ownerID)
        {
            NewsAttachmentManager.Instance().ToggleTemporaryAttachments(threadID, userID, ownerID);
        }
    }
}
