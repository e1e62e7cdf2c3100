/*
 * Contract shared by client and service: one operation, no return value, nullable owner ID.
 */
using System.ServiceModel;

namespace SpaceBuilder.News.Advanced.WCF
{
    [ServiceContract]
    public interface IAttachmentManage
    {
        [OperationContract]
        void ToggleTemporaryAttachmentsForNews(int threadID, int userID, int? ownerID);
    }
}
