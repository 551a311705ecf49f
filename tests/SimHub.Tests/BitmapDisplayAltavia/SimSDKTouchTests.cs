using SimHub.BitmapDisplay.Altavia.AirLink;
using Xunit;

namespace SimHub.Tests.BitmapDisplayAltavia
{
    public class SimSDKTouchTests
    {
        [Fact]
        public void TouchPointsFrameGivesEachPointBigEndian()
        {
            var frame = new byte[64];
            frame[8] = 0x21; // slave
            frame[9] = 0x12; // master
            frame[10] = 0x02; // display group
            frame[11] = 0x05; // touch points
            // Number of points that follow, each taking ten bytes from byte 13.
            frame[12] = 2;
            // Per point: X at bytes 1-2 and Y at bytes 3-4, high byte first (0x012C = 300, 0x00C8
            // = 200), then the touch type at byte 5, 1 for pressed and 2 for moved.
            byte[] first = { 0, 0x01, 0x2C, 0x00, 0xC8, 1, 40, 1 };
            byte[] second = { 1, 0x03, 0x20, 0x01, 0xE0, 2, 10, 1 };
            first.CopyTo(frame, 13);
            second.CopyTo(frame, 23);

            // The second point runs from byte 23 to byte 30, so a length of 40 covers it and a
            // length of 30 cuts it off.
            Assert.True(SimSDK.DashFrame.TryParseUpTouchPonitFrame(frame, 40, out var points));
            Assert.Equal(2, points.Count);
            Assert.Equal((300, 200, SimSDK.SimTouchType.TOUCH_PRESSED), (points[0].X, points[0].Y, points[0].Type));
            Assert.Equal((800, 480, SimSDK.SimTouchType.TOUCH_MOVED), (points[1].X, points[1].Y, points[1].Type));
            // Every point carries the slave address from byte 8 of the frame.
            Assert.Equal(0x21, points[1].SlaveAddr);

            // A frame too short for the points it announces gives none.
            Assert.False(SimSDK.DashFrame.TryParseUpTouchPonitFrame(frame, 30, out _));
        }
    }
}
