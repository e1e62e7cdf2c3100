/*
 * Runs one create, update, read and delete sequence on link categories and links through the
 * shared LinkDataProvider type, once with the site provider and once with the user provider. The
 * user test also checks the display order given to a link created without one.
 */
using System.Linq;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class LinksTests
    {
        /// <summary>
        /// Site links have no owner (ownerID null); a member's links are his.
        /// </summary>
        private static void CategoriesAndLinks(LinkDataProvider links, int? ownerID)
        {
            // For site links ownerID is null and is stored as OwnerID 0, while the id queries are
            // passed ownerID itself.
            LinkCategory category = new LinkCategory { OwnerID = ownerID ?? 0, CategoryName = "friends", Description = "d", DisplayOrder = 1 };
            // Create sets CategoryID on the object, and the rest of the method relies on it.
            links.CreateUpdateLinkCategory(category, DataProviderAction.Create);
            category.CategoryName = "partners";
            links.CreateUpdateLinkCategory(category, DataProviderAction.Update);
            Assert.Equal("partners", links.GetLinkCategory(true, category.CategoryID).CategoryName);
            Assert.Contains(category.CategoryID, links.GetLinkCategoryIDs(false, ownerID));

            Link text = new Link { OwnerID = ownerID ?? 0, CategoryID = category.CategoryID, Title = "text", LinkHref = "http://a.example.org/", DisplayOrder = 2 };
            Link image = new Link { OwnerID = ownerID ?? 0, CategoryID = category.CategoryID, Title = "image", LinkHref = "http://b.example.org/", ImageUrl = "b.png", LinkType = LinkTypes.Image, DisplayOrder = 1 };
            Link off = new Link { OwnerID = ownerID ?? 0, CategoryID = category.CategoryID, Title = "off", LinkHref = "http://c.example.org/", IsEnabled = false, DisplayOrder = 3 };
            // Display orders 2, 1 and 3 make the id lists below come out as image before text
            // before off.
            links.CreateUpdateLink(text, DataProviderAction.Create);
            links.CreateUpdateLink(image, DataProviderAction.Create);
            links.CreateUpdateLink(off, DataProviderAction.Create);
            // The site lists its enabled links only, a member's list all of his.
            Assert.Equal(ownerID == null ? new[] { image.LinkID, text.LinkID } : new[] { image.LinkID, text.LinkID, off.LinkID }, links.GetLinkIDs(ownerID, category.CategoryID, null));
            // The Image filter keeps only the image link.
            Assert.Equal(new[] { image.LinkID }, links.GetLinkIDs(ownerID, category.CategoryID, LinkTypes.Image));
            // The manage list includes the disabled link for both providers.
            Assert.Contains(off.LinkID, links.GetLinkIDsForManage(ownerID ?? 0));

            image.Title = "logo";
            links.CreateUpdateLink(image, DataProviderAction.Update);
            Link read = links.GetLink(false, image.LinkID);
            Assert.Equal("logo", read.Title);
            // GetLink fills CategoryName from the renamed category.
            Assert.Equal("partners", read.CategoryName);
            Assert.Equal(LinkTypes.Image, read.LinkType);
            Assert.Equal(ownerID ?? 0, read.OwnerID);

            links.DeleteLink(off.LinkID);
            Assert.Null(links.GetLink(true, off.LinkID));
            // Deleting by category removes the links still left in it, and the empty category is
            // deleted after them.
            links.DeleteLinksByCategoryID(category.CategoryID);
            Assert.Null(links.GetLink(true, text.LinkID));
            links.DeleteLinkCategory(category.CategoryID);
            Assert.Null(links.GetLinkCategory(true, category.CategoryID));
        }

        [Fact]
        public void SiteLinks()
        {
            CategoriesAndLinks(SiteLinkDataProvider.Instance(), null);
        }

        [Fact]
        public void UserLinks()
        {
            CategoriesAndLinks(UserLinkDataProvider.Instance(), 5070);

            // A link created without a display order gets the category's next one, from the store.
            LinkDataProvider links = UserLinkDataProvider.Instance();
            LinkCategory category = new LinkCategory { OwnerID = 22010, CategoryName = "friends", Description = "d" };
            links.CreateUpdateLinkCategory(category, DataProviderAction.Create);
            // The category's highest display order is 4, so a link created without one gets 4 + 1
            // = 5.
            links.CreateUpdateLink(new Link { OwnerID = 22010, CategoryID = category.CategoryID, Title = "a", LinkHref = "http://a.example.org/", DisplayOrder = 4 }, DataProviderAction.Create);
            Link next = new Link { OwnerID = 22010, CategoryID = category.CategoryID, Title = "b", LinkHref = "http://b.example.org/" };
            links.CreateUpdateLink(next, DataProviderAction.Create);
            Assert.Equal(5, next.DisplayOrder);
            // The order is set on the object and stored.
            Assert.Equal(5, links.GetLink(true, next.LinkID).DisplayOrder);
        }
    }
}
