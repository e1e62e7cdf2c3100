/*
 * WCF client proxy that sends the attachment toggle call over a channel to the remote service.
 * Constructors pick the endpoint from configuration or from an explicit binding and address.
 */
using System.ServiceModel;  
using System.ServiceModel.Channels;


namespace SpaceBuilder.Forum.Advanced.WCF {
    public class AttachmentManageClient : ClientBase<IAttachmentManage>, IAttachmentManage	{

        /// <summary>
        /// Uses the single endpoint configured for this contract.
        /// </summary>
        public AttachmentManageClient() {
        }

        public AttachmentManageClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public AttachmentManageClient(Binding binding, EndpointAddress address) : 
                base(binding, address) {
        }

		public void ToggleTemporaryAttachmentsForForum(int threadID, int userID, int? ownerID) {
			Channel.ToggleTemporaryAttachmentsForForum(threadID, userID, ownerID);
		}
    }
}
