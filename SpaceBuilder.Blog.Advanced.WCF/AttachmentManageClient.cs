/*
 * Calls the blog attachment operation on a remote WCF service. Each constructor sets how the
 * endpoint is found, and the method passes its arguments unchanged through the channel proxy.
 */
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web.Configuration;

using SpaceBuilder.Common;
using SpaceBuilder.Managers;


namespace SpaceBuilder.Blog.Advanced.WCF {
    public class AttachmentManageClient : ClientBase<IAttachmentManage>, IAttachmentManage {

        /// <summary>
        /// Relies on the default endpoint configured for this contract in the application's config
        /// file.
        /// </summary>
        public AttachmentManageClient() {
        }
        
        public AttachmentManageClient(string endpointConfigurationName)
            : base(endpointConfigurationName) {
        }

        public AttachmentManageClient(Binding binding, EndpointAddress address)
            : base(binding, address) {
        }

        public void ToggleTemporaryAttachmentsForBlog(int threadID, int userID, int? ownerID) {
            base.Channel.ToggleTemporaryAttachmentsForBlog(threadID, userID, ownerID);
        }
    }
}
