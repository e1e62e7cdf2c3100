/*
 * WCF client proxy for the attachment contract. The constructors hand endpoint configuration, or
 * an explicit binding and address, to ClientBase, and the operation passes its arguments unchanged
 * through the channel to the service.
 */
using System.ServiceModel;
using System.ServiceModel.Activation;

namespace SpaceBuilder.News.Advanced.WCF
{
    public class AttachmentManageClient : ClientBase<IAttachmentManage>, IAttachmentManage
    {
        /// <summary>
        /// Uses the endpoint configured for this contract in the application configuration.
        /// </summary>
        public AttachmentManageClient()
		{
			// Left blank intentionally
		}
		
		public AttachmentManageClient( string endpointConfigurationName )
			: base( endpointConfigurationName )
		{
			// Left blank intentionally
		}
		
		public AttachmentManageClient( System.ServiceModel.Channels.Binding binding, EndpointAddress address )
			: base( binding, address )
		{
			// Left blank intentionally
		}



		#region IAttachmentManage Members

		public void ToggleTemporaryAttachmentsForNews(int threadID, int userID, int? ownerID)
		{
			this.Channel.ToggleTemporaryAttachmentsForNews(threadID, userID, ownerID);
		}

		#endregion
	}
}
