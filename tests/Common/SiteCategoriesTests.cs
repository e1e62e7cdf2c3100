/*
 * Builds a category tree for application 5050 and checks it after each change: renaming and
 * reordering, localized names, moving a branch, and merging one category into another. Tree
 * renders the cached listing as one string. Each name is prefixed by one dash per level of depth
 * and followed by its child count in brackets, so "plants(1) -trees(1) --dogs" means dogs is two
 * levels down. After moves and merges the depths and counts are also read straight from
 * SiteCategoryDataProvider, which shows they are stored and not only computed in the cache.
 * Deleting the one remaining root empties both views.
 */
using System.Collections.Generic;
using System.Linq;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class SiteCategoriesTests
    {
        /// <summary>
        /// Parent ID 0 makes a root category; the returned category carries the CategoryID that the
        /// later calls use.
        /// </summary>
        private static SiteCategory Create(SiteCategories categories, string name, int parentID, int displayOrder)
        {
            return categories.Create(new SiteCategory { ApplicationID = categories.ApplicationID, CategoryName = name, ParentID = parentID, DisplayOrder = displayOrder });
        }

        /// <summary>
        /// Takes the listing in tree order, with each parent followed by its subtree. Counts are
        /// shown only when they are above zero, so a leaf prints as its bare name.
        /// </summary>
        private static string Tree(SiteCategories categories)
        {
            return string.Join(" ", categories.GetAll(true).Select(c => new string('-', c.Depth) + c.CategoryName + (c.ChildCount > 0 ? "(" + c.ChildCount + ")" : "")));
        }

        [Fact]
        public void SiteCategoryTreeOfAnApplication()
        {
            SiteCategories categories = SiteCategories.Instance(5050);
            SiteCategory animals = Create(categories, "animals", 0, 1), plants = Create(categories, "plants", 0, 2);
            SiteCategory cats = Create(categories, "cats", animals.CategoryID, 1), dogs = Create(categories, "dogs", animals.CategoryID, 2);
            SiteCategory trees = Create(categories, "trees", plants.CategoryID, 1);
            cats.ItemCount = 3;
            categories.Update(cats);
            Assert.Equal("animals(2) -cats -dogs plants(1) -trees", Tree(categories));
            // CumulateItemCount adds the counts of a category's descendants to its own: animals
            // has 0 itself and cats has 3, giving 3.
            Assert.Equal(3, categories.Get(animals.CategoryID, true).CumulateItemCount);
            Assert.Equal(new[] { "animals", "plants" }, categories.GetRoots(true).Select(c => c.CategoryName));
            Assert.Equal(new[] { "cats", "dogs" }, categories.GetAllChilds(animals.CategoryID, true).Select(c => c.CategoryName));
            Assert.Equal(new[] { "trees" }, categories.GetAllChilds<SiteCategory>(plants.CategoryID, true).Select(c => c.CategoryName));

            // A fresh object with the same ID replaces the stored one. DisplayOrder 3 now sorts
            // kittens after dogs, which has 2.
            categories.Update(new SiteCategory { CategoryID = cats.CategoryID, ParentID = animals.CategoryID, ApplicationID = 5050, CategoryName = "kittens", DisplayOrder = 3 });
            Assert.Equal("animals(2) -dogs -kittens plants(1) -trees", Tree(categories));

            // Localized names are static and keyed by category ID alone, with no application.
            SiteCategories.UpdateSiteCategorieNameRes(cats.CategoryID, new Dictionary<string, string> { { "en-US", "Kittens" } });
            Assert.Equal("Kittens", SiteCategories.GetSiteCategorieNameRes(cats.CategoryID, true)["en-US"]);

            // Moving dogs under trees changes both parents' child counts, animals from 2 to 1 and
            // trees from 0 to 1, and moves dogs to depth 2.
            categories.Move(dogs.CategoryID, trees.CategoryID);
            Assert.Equal("animals(1) -kittens plants(1) -trees(1) --dogs", Tree(categories));
            // GetAllChilds returns every descendant and not only direct children, so the
            // grandchild dogs follows trees.
            Assert.Equal(new[] { "trees", "dogs" }, categories.GetAllChilds<SiteCategory>(plants.CategoryID, true).Select(c => c.CategoryName));
            // Merging removes plants and hands its children to animals. trees (order 1) sorts
            // before kittens (order 3), and dogs keeps its place under trees.
            categories.Merge(plants.CategoryID, animals.CategoryID);
            Assert.Equal("animals(2) -trees(1) --dogs -kittens", Tree(categories));
            int maxDepth;
            // The provider's own listing agrees with the cache in name, depth and child count, and
            // reports the deepest level through maxDepth.
            Assert.Equal("animals:0:2 trees:1:1 kittens:1:0 dogs:2:0", string.Join(" ", SiteCategoryDataProvider.Instance()
                .GetSiteCategories(true, 5050, out maxDepth).Select(c => c.CategoryName + ":" + c.Depth + ":" + c.ChildCount)));
            Assert.Equal(2, maxDepth);
            SiteCategory birds = Create(categories, "birds", cats.CategoryID, 1);
            Assert.Equal("animals(2) -trees(1) --dogs -kittens(1) --birds", Tree(categories));
            // A level deeper than the cached tree's, then moved and merged with its parent: the depths are stored.
            Create(categories, "finches", birds.CategoryID, 1);
            // cats moves under trees with its subtree, so kittens goes to depth 2, birds to 3 and
            // finches to 4.
            categories.Move(cats.CategoryID, trees.CategoryID);
            // Merging cats into dogs removes cats. Its child birds moves under dogs at the same
            // depth, so finches stays at depth 4.
            categories.Merge(cats.CategoryID, dogs.CategoryID);
            Assert.Equal("animals(1) -trees(1) --dogs(1) ---birds(1) ----finches", Tree(categories));
            Assert.Equal(4, SiteCategoryDataProvider.Instance().GetSiteCategories(true, 5050, out maxDepth).Single(c => c.CategoryName == "finches").Depth);

            // Deleting the root removes its whole subtree, so nothing is left in the cache or in
            // the store.
            categories.Delete(animals.CategoryID);
            Assert.Empty(categories.GetAll(true));
            Assert.Empty(SiteCategoryDataProvider.Instance().GetSiteCategories(true, 5050, out maxDepth));
        }
    }
}
