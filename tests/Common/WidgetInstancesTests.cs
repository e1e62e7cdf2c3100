/*
 * Creates, edits, moves and deletes widget instances on an owner's "Home" page with the "Default"
 * theme, and compares each result with ThemeDataProvider's stored rows. A second test takes owner
 * 0's widgets on a page as that page's defaults. It checks that initializing a member's page
 * copies them only once, and that restoring the page brings the member back to the same count.
 */
using System.Linq;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class WidgetInstancesTests
    {
        [Fact]
        public void AnOwnersWidgetsAreCreatedChangedMovedAndDeletedInTheZonesOfHisPage()
        {
            // Both instances land in zone 2, with none in the frozen zone 1.
            WidgetInstances.CreateWidgetInstance("Html", 6131, "Default", "Home");
            WidgetInstances.CreateWidgetInstance("Html", 6131, "Default", "Home");

            // The frozen zone 1 takes none; the newest is on top of zone 2.
            WidgetInstance[] zone2 = ThemeDataProvider.Instance().GetOwnerWidgetInstances(6131, 2).ToArray();
            // The cached listing agrees with the stored rows in both content and order.
            Assert.Equal(zone2.Select(w => w.InstanceID), WidgetInstances.GetOwnerWidgetInstances(6131, 2, true).Select(w => w.InstanceID));
            Assert.True(zone2[0].InstanceID > zone2[1].InstanceID);
            // GetUsedWidgetIDs counts instances per widget type on the page: two "Html" widgets
            // here.
            Assert.Equal(2, WidgetInstances.GetUsedWidgetIDs(6131, "Home", "Default")["Html"]);

            WidgetInstance first = WidgetInstances.GetWidgetInstance(zone2[0].InstanceID, true);
            first.Title = "Links";
            WidgetInstances.UpdateWidgetInstance(first);
            // The title change is in the stored row, not only in the cached instance.
            Assert.Equal("Links", ThemeDataProvider.Instance().GetWidgetInstance(first.InstanceID).Title);
            // The stored XML keeps the owner.
            Assert.Equal(6131, new WidgetInstance(first.ToXmlString()).OwnerID);

            // The third argument names the instance that the moved one is placed before. With 0,
            // zone2[1] enters the empty zone 3.
            WidgetInstances.MoveWidgetInstance(zone2[1].InstanceID, 3, 0);
            WidgetInstances.MoveWidgetInstance(zone2[0].InstanceID, 3, zone2[1].InstanceID);
            Assert.Equal(new[] { zone2[0].InstanceID, zone2[1].InstanceID }, ThemeDataProvider.Instance().GetOwnerWidgetInstances(6131, 3).Select(w => w.InstanceID));
            Assert.Equal(new[] { zone2[0].InstanceID, zone2[1].InstanceID }, WidgetInstances.GetOwnerWidgetInstances(6131, 3, true).Select(w => w.InstanceID));
            // After both moves zone 2 is empty in the cache too.
            Assert.Empty(WidgetInstances.GetOwnerWidgetInstances(6131, 2, true));
            Assert.Equal(3, WidgetInstances.GetWidgetInstance(zone2[0].InstanceID, true).ZoneID);

            WidgetInstances.DeleteWidgetInstance(zone2[1].InstanceID);
            Assert.Null(WidgetInstances.GetWidgetInstance(zone2[1].InstanceID, true));
            // Deleting one instance brings the page's "Html" count from 2 to 1.
            Assert.Equal(1, WidgetInstances.GetUsedWidgetIDs(6131, "Home", "Default")["Html"]);
        }

        [Fact]
        public void MembersGetAndGetBackThePagesDefaultWidgets()
        {
            // Owner 0's widgets on a page are its defaults.
            if (ThemeDataProvider.Instance().GetOwnerWidgetInstances(0, 2).Count == 0)
                WidgetInstances.CreateWidgetInstance("Html", 0, "Default", "Home");
            // Owner 0 is given a default widget if it has none, so that defaults is at least 1.
            int defaults = ThemeDataProvider.Instance().GetUsedWidgetIDs(0, "Home", "Default")["Html"];

            WidgetInstances.InitializeUserWidgetInstance(6141, "Default", "Home");
            WidgetInstances.InitializeUserWidgetInstance(6141, "Default", "Home");
            Assert.Equal(defaults, ThemeDataProvider.Instance().GetUsedWidgetIDs(6141, "Home", "Default")["Html"]);

            WidgetInstances.CreateWidgetInstance("Html", 6141, "Default", "Home");
            WidgetInstances.RestoreDefaultSettings(6141, "Default", "Home");

            Assert.Equal(defaults, WidgetInstances.GetUsedWidgetIDs(6141, "Home", "Default")["Html"]);
            Assert.Equal(defaults, WidgetInstances.GetOwnerWidgetInstances(6141, 2, true).Count);
        }
    }
}
