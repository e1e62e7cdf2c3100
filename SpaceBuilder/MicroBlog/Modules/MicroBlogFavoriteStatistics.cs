/*
 * During Init, hooks em_MicroBlogFavoriteCount onto the service event manager's FavoriteChange
 * event, so it receives each raised change's favorite, item key and object state.
 */
using System.Xml.Linq;
using SpaceBuilder.Common;

namespace SpaceBuilder.MicroBlog.Modules
{
    public class MicroBlogFavoriteStatistics : IServiceModule
    {
        #region IServiceModule Members

        public void Init(ServiceEventManager em, XElement node)
        {
            em.FavoriteChange += new FavoriteEventHandler(em_MicroBlogFavoriteCount);
        }

        void em_MicroBlogFavoriteCount(Favorite favorite, string favoriteItemKey,ObjectState state)
        {
        }
        #endregion
    }
}
