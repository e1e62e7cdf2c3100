/*
 * Checks that code sets inserted directly with SQL are read back with their flags and per-language
 * names. It also checks that code items are created, renamed, nested, and deleted together with
 * their children.
 */
using System.Collections.Generic;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class CodeSetsTests
    {
        [Fact]
        public void CodeSetsAndTheirItemsAreReadWithTheirNames()
        {
            // The bit columns map to bools: IsMultilevel 1 becomes true and AllowEdit 0 becomes
            // false.
            Database.Execute("insert into spb_CodeSets (Code, Name, IsMultilevel, AllowAddDelete, AllowEdit) values ('Job7000', 'Jobs', 1, 1, 0)");
            Database.Execute("insert into spb_CodeSetNameRes (CodeSetCode, LanguageCode, Name) values ('Job7000', 'en-US', 'Occupations')");
            CodeSet codeSet = CodeSets.GetCodeSet("Job7000");
            Assert.Equal(new object[] { "Jobs", true, false }, new object[] { codeSet.Name, codeSet.IsMultilevel, codeSet.AllowEdit });
            Assert.True(CodeSets.GetCodeSets().ContainsKey("Job7000"));
            Assert.Equal("Occupations", CodeSets.GetCodeSetNameRes("Job7000")["en-US"]);

            ServiceDataProvider provider = ServiceDataProvider.Instance();
            CodeItem teacher = new CodeItem { CodeSetCode = "Job7000", ItemID = 2, Name = "Teacher", DisplayOrder = 1 };
            provider.CreateUpdateCodeItem(teacher, DataProviderAction.Create);
            provider.CreateUpdateCodeItem(new CodeItem { CodeSetCode = "Job7000", ItemID = 3, ParentItemID = 2, Name = "Tutor", DisplayOrder = 2 }, DataProviderAction.Create);
            teacher.Name = "Teachers";
            provider.CreateUpdateCodeItem(teacher, DataProviderAction.Update);
            provider.UpdateCodeItemNameRes("Job7000", 2, new Dictionary<string, string> { { "en-US", "Educators" } });

            Dictionary<int, CodeItem> items = provider.GetCodeItems("Job7000");
            // Items are keyed by ItemID, and the keys are expected in the order 2, 3.
            Assert.Equal(new[] { 2, 3 }, items.Keys);
            Assert.Equal(1, items[3].Depth);
            Assert.Equal("Educators", items[2].CodeItemNameRes["en-US"]);
            // The site's configuration has multilingual names off, so the stored name is shown.
            Assert.Equal("Teachers", provider.GetCodeItem("Job7000", 2).GetMultilingualName("en-US"));

            // Only item 2 is deleted, yet the set is then empty, so the child item 3 is removed
            // along with it.
            provider.DeleteCodeItem("Job7000", 2);
            Assert.Empty(provider.GetCodeItems("Job7000"));
        }
    }
}
