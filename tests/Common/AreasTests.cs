/*
 * Tests the area hierarchy and related lookups through ServiceDataProvider and Areas. It covers
 * depth and child counts when areas are created, moved and deleted, and IP-to-area resolution. It
 * also checks per-language names, and school and job-sort listings. Each test uses its own block
 * of area codes (71xx, 72xx, 73xx), so its asserts do not depend on the other tests.
 */
using System.Collections.Generic;
using System.Linq;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class AreasTests
    {
        /// <summary>
        /// Stores an area under the given parent code, where an empty code means a root, and
        /// returns the provider's result, which carries the computed Depth.
        /// </summary>
        private static Area CreateArea(string code, string parentCode, string name)
        {
            Area area = new Area { AreaCode = code, ParentCode = parentCode, Name = name, PostCode = "7000" };
            return ServiceDataProvider.Instance().CreateUpdateArea(area, DataProviderAction.Create);
        }

        [Fact]
        public void AreasAreFoundWithTheirParentNamesAndAddressRanges()
        {
            CreateArea("7100", "", "North");
            Area city = CreateArea("7101", "7100", "Harbour");
            // A child of a root area is expected to have Depth 1.
            Assert.Equal(1, city.Depth);
            ServiceDataProvider.Instance().UpdateAreaNameRes("7101", new Dictionary<string, string> { { "en-US", "Harbour City" } });
            // 192.168.0.0 to 192.168.0.255
            Database.Execute("insert into spb_IPAreas (StartIP, EndIP, AreaCode) values (3232235520, 3232235775, '7101')");

            // 3232235530 is 3232235520 + 10, which is 192.168.0.10. That falls inside the range
            // inserted above, so the lookup resolves to area 7101.
            Area found = Areas.GetArea(ServiceDataProvider.Instance().GetAreaCodeByIP(3232235530), true);
            Assert.Equal("North", found.Parent.Name);
            Assert.Equal("Harbour City", found.AreaNameRes["en-US"]);
            // The site's configuration has multilingual names off, so the stored name is shown.
            Assert.Equal("Harbour", found.GetMultilingualAreaName("en-US"));
            // An address that no range covers is expected to resolve to an empty string, not null.
            Assert.Equal("", ServiceDataProvider.Instance().GetAreaCodeByIP(1));
        }

        [Fact]
        public void MovingAndDeletingKeepChildCountsAndDepths()
        {
            ServiceDataProvider provider = ServiceDataProvider.Instance();
            CreateArea("7200", "", "West");
            CreateArea("7201", "7200", "Valley");
            Area town = CreateArea("7202", "7201", "Town");
            CreateArea("7203", "7202", "Village");

            town.ParentCode = "7200";
            provider.CreateUpdateArea(town, DataProviderAction.Update);
            provider.UpdateAreaDepth("7202", -1);
            int maxDepth;
            Dictionary<string, Area> areas = provider.GetAllAreas(true, out maxDepth).ToDictionary(a => a.AreaCode);
            // 7200 now has Valley and Town as children (2), and Valley has lost Town (0).
            Assert.Equal(new[] { 2, 0, 1, 2 }, new[] { areas["7200"].ChildCount, areas["7201"].ChildCount, areas["7202"].Depth, areas["7203"].Depth });

            // Deleting 7202 also removes its child 7203 and lowers 7200's child count from 2 to 1.
            provider.DeleteArea("7202");
            areas = provider.GetAllAreas(true, out maxDepth).ToDictionary(a => a.AreaCode);
            Assert.False(areas.ContainsKey("7203"));
            Assert.Equal(1, areas["7200"].ChildCount);
        }

        [Fact]
        public void SchoolsAndJobSortsAreListed()
        {
            ServiceDataProvider provider = ServiceDataProvider.Instance();
            CreateArea("7300", "", "South");
            School school = provider.CreateUpdateSchool(new School { SchoolName = "High", SchoolType = SchoolTypes.SeniorHighSchool, AreaCode = "7300" }, DataProviderAction.Create);
            provider.CreateUpdateSchool(new School { SchoolName = "College", SchoolType = SchoolTypes.University, AreaCode = "7300" }, DataProviderAction.Create);
            school.SchoolName = "Senior High";
            provider.CreateUpdateSchool(school, DataProviderAction.Update);

            // Filtering by area 7300 and the senior-high type returns only the renamed school.
            Assert.Equal(new List<int> { school.SchoolID }, provider.GetSchoolIDs("7300", SchoolTypes.SeniorHighSchool, false).GetAll());
            // AreaName comes from area 7300, which is "South".
            Assert.Equal("Senior High South", provider.GetSchool(school.SchoolID).SchoolName + " " + provider.GetSchool(school.SchoolID).AreaName);
            provider.DeleteSchool(school.SchoolID);
            // A null type lists every type, so only the university remains after the delete.
            Assert.Single(provider.GetSchoolIDs("7300", null, false).GetAll());

            // Job sorts are inserted with raw SQL because the provider is only read from here.
            Database.Execute("insert into spb_JobSorts (JobSortKey, Name) values ('7000', 'Teaching')");
            Database.Execute("insert into spb_JobSortNameRes (JobSortKey, LanguageCode, Name) values ('7000', 'en-US', 'Education')");
            Assert.Equal("Teaching", provider.GetJobSorts()["7000"]);
            Assert.Equal("Education", provider.GetJobSortNameRes("7000")["en-US"]);
        }
    }
}
