/*
 * Before a user share thread is saved, checks the posting date when the thread is new and formats
 * its body for storage.
 */
using System.Xml.Linq;
using SpaceBuilder.Common;
using SpaceBuilder.Share;

namespace SpaceBuilder.Share.Modules
{
    /// <summary>
    /// 格式化共享主题
    /// </summary>
    public class UserShareThreadFormatting : IShareModule
    {
        public void Init(ShareEventManager em, XElement xElement)
        {
            em.BeforeUserShareThreadChange += new UserShareThreadEventHandler(em_BeforeUserShareThreadChange);
        }

        private void em_BeforeUserShareThreadChange(UserShareThread userShareThread, GlobalEventArgs e)
        {
            if (e.State == ObjectState.Create)
                Globals.CheckPostDate();

            // This runs for every state, not only creation, so edited bodies are stored in the
            // same format.
            userShareThread.Body = Formatter.FormatMultiLinePlainTextForStorage(userShareThread.Body, true);
        }
    }
}
