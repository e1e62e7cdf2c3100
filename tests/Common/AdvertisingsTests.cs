/*
 * Exercises the advertising service end to end against the database, using present area 2 and
 * position codes starting with "i6-". It creates two positions, one with an uploaded PNG, and two
 * advertisements, then links them to positions. It then checks lookups, ordering, width listing,
 * position updates, relinking and deletion. The steps depend on running in this order: the later
 * asserts use the positions and links made at the start, and the final null checks come only after
 * the deletes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class AdvertisingsTests
    {
        [Fact]
        public void PositionsKeepTheirImageAndTheAdvertisementsLinkedToThem()
        {
            MemoryStream image = new MemoryStream();
            using (Bitmap bitmap = new Bitmap(2000, 100))
                bitmap.Save(image, ImageFormat.Png);
            AdvertisingPosition top = new AdvertisingPosition { PositionCode = "i6-top", PresentAreaID = 2, Width = 468, Maximum = 2 };
            Advertisings.CreateAdvertisingPosition(top, image);
            Advertisings.CreateAdvertisingPosition(new AdvertisingPosition { PositionCode = "i6-side", PresentAreaID = 2, Width = 120, AllowSystem = false }, null);

            Advertising system = new Advertising { PresentAreaID = 2 };
            Advertising own = new Advertising { PresentAreaID = 2, OwnerID = 6071 };
            Advertisings.CreateAdvertising(system);
            Advertisings.CreateAdvertising(own);
            Advertisings.UpdatePositionsOfAdvertising(system.AdvertisingID, new List<string> { "i6-top" });
            Advertisings.UpdatePositionsOfAdvertising(own.AdvertisingID, new List<string> { "i6-top", "i6-side" });

            Assert.Equal("i6-top.png", Advertisings.GetAdvertisingPosition("i6-top", true).ImageUrl);
            using (Image stored = Image.FromStream(Advertisings.GetAdvertisingPositionPhoto("i6-top").OpenReadStream()))
                Assert.Equal(SiteSettingsManager.GetSiteSettings().AdvertisingPositionImageMaxWidth, stored.Width);
            // The ads of a position are expected in creation order: the system ad first, then the
            // owned one.
            Assert.Equal(new[] { system.AdvertisingID, own.AdvertisingID }, Advertisings.GetAdvertisingsOfPosition("i6-top").Select(a => a.AdvertisingID));
            Assert.Equal(new[] { own.AdvertisingID }, Advertisings.GetAdvertisingsOfPosition("i6-top", 6071, false, true).Select(a => a.AdvertisingID));
            Assert.False(Advertisings.GetPositionsOfAdvertising(own.AdvertisingID).Single(p => p.PositionCode == "i6-top").CanAddAdvertisings());
            Assert.Equal(new[] { "i6-side", "i6-top" }, Advertisings.GetAdvertisingPositions(2).Select(p => p.PositionCode));
            List<AdvertisingPosition> sorted = Advertisings.GetAdvertisingPositions(2);
            sorted.Reverse();
            sorted.Sort();
            Assert.Equal(new[] { "i6-side", "i6-top" }, sorted.Select(p => p.PositionCode));
            Assert.Equal(new[] { "i6-side" }, Advertisings.GetAdvertisingPositions(false).Where(p => p.PositionCode.StartsWith("i6-")).Select(p => p.PositionCode));
            Assert.Contains(468, Advertisings.GetAdvertisingPositionWidths());
            // Only the local object is changed; passing a null image updates the other fields, and
            // the width is then read back from the store to prove the change was saved.
            top.Width = 728;
            Advertisings.UpdateAdvertisingPosition(top, null);
            Assert.Equal(728, Advertisings.GetAdvertisingPosition("i6-top", true).Width);
            Advertisings.CreateAdvertisingPosition(new AdvertisingPosition { PositionCode = "i6-channel", PresentAreaID = 1, Width = 120 }, null);
            Advertisings.UpdatePositionsOfAdvertising(system.AdvertisingID, new List<string> { "i6-top", "i6-channel" });
            Advertisings.GetAdvertisingsOfPosition("i6-channel");
            Advertisings.UpdatePositionsOfAdvertising(system.AdvertisingID, new List<string> { "i6-top", "i6-channel" });
            Assert.Equal(new[] { system.AdvertisingID }, Advertisings.GetAdvertisingsOfPosition("i6-channel").Select(a => a.AdvertisingID));
            // Leaving a code out of the new list removes that link: i6-channel ends up with no
            // ads.
            Advertisings.UpdatePositionsOfAdvertising(system.AdvertisingID, new List<string> { "i6-top" });
            Assert.Empty(Advertisings.GetAdvertisingsOfPosition("i6-channel"));
            Assert.Equal(own.AdvertisingID, Advertisings.GetAdvertisings(10, 1, 2, 6071).Records.Single().AdvertisingID);

            Advertisings.DeleteAdvertisings(2, new[] { own.AdvertisingID });
            Advertisings.DeleteAdvertisingPositions(new List<string> { "i6-side" });

            Assert.Null(Advertisings.GetAdvertising(own.AdvertisingID, true));
            Assert.Equal(new[] { system.AdvertisingID }, AdvertisingDataProvider.Instance().GetAdvertisings(true, "i6-top", null, true));
            Assert.Null(Advertisings.GetAdvertisingPositionForAdmin("i6-side"));
            Assert.Null(Advertisings.GetAdvertisingPosition("i6-side", true));
        }
    }
}
