using System.Linq;
using System.Drawing;
using SimHub.BitmapDisplay.Core;
using Xunit;

namespace SimHub.Tests.BitmapDisplayCore
{
    public class ChangeDetector16BitsTests
    {
        /// <summary>
        /// Pins the array so the raw pointer stays valid for the whole Compare call.
        /// </summary>
        private static unsafe void Compare(ChangeDetector16Bits detector, ushort[] frame)
        {
            fixed (ushort* p = frame)
                detector.Compare((System.IntPtr)p);
        }

        [Fact]
        public void OnlyTheTilesThatChangedAreReportedAndJoined()
        {
            var detector = new ChangeDetector16Bits(100, 70, 32);
            var frame = new ushort[100 * 70];
            // A new detector compares against zeros, so a blank first frame reports no change.
            Compare(detector, frame);
            Assert.Empty(detector.GetChangedRegions());

            // Two neighbouring tiles on the first tile row, and the bottom-right clipped tile.
            frame[5 * 100 + 10] = 0xF800;
            // A pixel's index is y × 100 + x. (10,5) falls in tile (0,0), (40,1) in (1,0), (40,40)
            // in (1,1) and (99,69) in (3,2).
            frame[40 * 100 + 40] = 0x07E0;
            frame[1 * 100 + 40] = 0x001F;
            frame[69 * 100 + 99] = 0xFFFF;
            Compare(detector, frame);
            var rects = detector.GetChangedRegions().Select(r => r.Rect).ToList();

            Assert.Contains(new Rectangle(0, 0, 64, 32), rects);
            Assert.Contains(new Rectangle(32, 32, 32, 32), rects);
            // Neither 100 nor 70 is a multiple of 32, so the last tile is clipped to 4 × 6.
            Assert.Contains(new Rectangle(96, 64, 4, 6), rects);
            Assert.Equal(3, rects.Count);

            // The detector keeps the last frame it compared, so the same frame again reports
            // nothing.
            Compare(detector, frame);
            Assert.Empty(detector.GetChangedRegions());
        }

        [Fact]
        public void EqualSpansOnFollowingTileRowsBecomeOneArea()
        {
            var detector = new ChangeDetector16Bits(64, 64, 32);
            var frame = new ushort[64 * 64];
            frame[0] = 1;
            // Pixel (0,40) lies in the tile below the one holding (0,0). Both span x 0-31, so they
            // join into one 32 × 64 area.
            frame[40 * 64] = 1;
            Compare(detector, frame);
            Assert.Equal(new[] { new Rectangle(0, 0, 32, 64) }, detector.GetChangedRegions().Select(r => r.Rect));
        }
    }
}
