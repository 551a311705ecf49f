using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ArqSerialLib;
using SerialDash;
using Xunit;

namespace SimHub.Tests.SerialDash
{
    public class SerialDashControllerTests
    {
        [Fact]
        public void DashGetsItsFramesAndItsButtonsAreReadBack()
        {
            using (var device = new DashDevice())
            {
                var settings = new DashSettings { readButtons = true };
                // The dash thread answers Connect's queries, and 5000 ms leaves it ample time.
                var controller = new SerialDashController(settings, new ArqSerial(device.Port) { ReadTimeout = 5000 });
                try
                {
                    Assert.True(controller.Connect());
                    Assert.Equal("TestDash", controller.ConnectedDevice.DeviceName);
                    Assert.Equal("ID42", controller.ConnectedDevice.UniqueId);
                    Assert.Equal(1, controller.ConnectedDevice.TM1638ModulesCount);
                    // Connect registers the controller on its settings.
                    Assert.Same(controller, settings.Controller);

                    controller.SetText(0, "12.5");
                    controller.SetLedColor(0, 0, LedColor.Red);
                    controller.SetLedColor(0, 1, LedColor.Yellow);
                    controller.SetRGBLedColor(1, Color.FromArgb(10, 20, 30));
                    controller.Boost = 77;
                    controller.Rpm = 3000;
                    controller.TachCalibrationPoints = new List<TachCalibrationPoint>
                    {
                        new TachCalibrationPoint { RPM = 2000, Delta = 100 },
                        new TachCalibrationPoint { RPM = 4000, Delta = 500 },
                    };
                    // Bit n of the first byte is module 0's Button n+1: 0x05 sets bits 0 and 2,
                    // which are Buttons 1 and 3. In the second byte, bit 1 gives additional button
                    // 2.
                    device.Buttons = new byte[] { 0x05, 0x02 };
                    var pressed = new List<string>();
                    controller.TM1638_ButtonChanged += (screen, button, status) => pressed.Add(screen + ":" + button + ":" + status);
                    controller.AdditionalButtonChanged += (name, status) => pressed.Add("extra" + name + ":" + status);

                    controller.Send(null, false);

                    // Module 0 comes first, then eight left-aligned digit bytes with the point
                    // folded into the '2' (0x5B | 0x80), then the LED masks. Red sets bit 0 in the
                    // first mask; yellow sets bit 1 in both.
                    Assert.Equal(new byte[] { 3, 0x35, 0, 0x06, 0x5B | 0x80, 0x6D, 0, 0, 0, 0, 0, 0b11, 0b10 }, device.Command(DashProtocol.PROTOCOL_COMMAND_SENDTEXT));
                    // Three bytes per LED. LED 0 was not set and stays 0, 0, 0.
                    Assert.Equal(new byte[] { 3, 0x36, 0, 0, 0, 10, 20, 30 }, device.Command(DashProtocol.PROTOCOL_COMMAND_SENDRGB));
                    Assert.Equal(new byte[] { 3, 0x55, 77 }, device.Command(DashProtocol.PROTOCOL_COMMAND_BOOST));
                    // 3000 rpm is halfway between the marks, so the delta is 300, sent high byte
                    // first as 1, 44.
                    Assert.Equal(new byte[] { 3, 0x54, 1, 44, 1 }, device.Command(DashProtocol.PROTOCOL_COMMAND_TACHIMETER));
                    Assert.Equal(new[] { "0:Button1:True", "0:Button3:True", "extra2:True" }, pressed);

                    // Unchanged buttons raise nothing; a release is reported.
                    device.Buttons = new byte[] { 0x04, 0x02 };
                    pressed.Clear();
                    controller.Send(null, false);
                    // Going from 0x05 to 0x04 clears only bit 0, and the bits left set raise
                    // nothing.
                    Assert.Equal(new[] { "0:Button1:False" }, pressed);
                }
                finally
                {
                    controller.End();
                }
            }
        }

        [Fact]
        public void GraphicalLcdItemsGoOutBetweenAClearAndADisplay()
        {
            using (var device = new DashDevice { Features = "K", Modules = 0, RgbLeds = 0, AdditionalButtons = 0 })
            {
                var controller = new SerialDashController(new DashSettings(), new ArqSerial(device.Port) { ReadTimeout = 5000 });
                try
                {
                    Assert.True(controller.Connect());
                    var lcd = new LcdData();
                    lcd.RenderData.Add(new LcdText { X = 2, Y = 3, Text = "Hi" });
                    // A quarter of the way, horizontal: 1 + 40 * 0.25 dots from the left.
                    lcd.RenderData.Add(new LcdProgressBar { X = 0, Y = 10, Width = 42, Height = 6, MinValue = 0, MaxValue = 100, Value = 25, Fill = true });
                    // X2 300 and Y2 -4 go out held to one byte, as 255 and 0.
                    lcd.RenderData.Add(new LcdLine { X1 = 1, Y1 = 1, X2 = 300, Y2 = -4, Thickness = 2 });
                    controller.GraphLcdData[0] = lcd;

                    controller.Send(null, false);
                    // Send returns after flushing, so wait for the display frame before reading
                    // what arrived.
                    device.WaitFor(() => device.LcdCommands().Any(i => i[2] == DashProtocol.PROTOCOL_COMMAND_NOKIALCD_DISPLAY));

                    var k = DashProtocol.PROTOCOL_COMMAND_NOKIALCD;
                    // The bar is an outline 'R' plus a fill 'F' one dot inside it. The fill is 42
                    // - 2 = 40 wide, of which a quarter is 10, and 6 - 2 = 4 high.
                    Assert.Equal(new[]
                    {
                        new byte[] { 3, k, (byte)'C', 0 },
                        new byte[] { 3, k, (byte)'P', 0, 2, 3, 1, 1, 1, 0, 0, (byte)'H', (byte)'i', 0 },
                        new byte[] { 3, k, (byte)'R', 0, 0, 10, 42, 6, 0, 1 },
                        new byte[] { 3, k, (byte)'F', 0, 1, 11, 10, 4, 0, 1 },
                        new byte[] { 3, k, (byte)'T', 0, 1, 1, 255, 0, 1, 2 },
                        new byte[] { 3, k, (byte)'D', 0 },
                    }, device.LcdCommands());
                }
                finally
                {
                    controller.End();
                }
            }
        }

        [Fact]
        public void TachDeltaFollowsTheCalibrationMarks()
        {
            // The port is never connected, because GetTachDelta needs no device.
            var controller = new SerialDashController(new DashSettings(), new ArqSerial(new SimHubSystem.DevicePort()));
            // With no marks, the delta is the rpm itself.
            Assert.Equal(1234, controller.GetTachDelta(1234));
            // Marks given out of order must give the same result as sorted ones.
            controller.TachCalibrationPoints = new List<TachCalibrationPoint>
            {
                new TachCalibrationPoint { RPM = 4000, Delta = 500 },
                new TachCalibrationPoint { RPM = 2000, Delta = 100 },
            };
            // Below the first mark, the delta scales from zero: 1000 / 2000 * 100 = 50.
            Assert.Equal(50, controller.GetTachDelta(1000));
            Assert.Equal(300, controller.GetTachDelta(3000));
            // Past the last mark, the last delta holds.
            Assert.Equal(500, controller.GetTachDelta(9000));
        }

        [Fact]
        public void DefaultFontPutsPointsOnTheDigitBeforeAndTurnsInvertedScreens()
        {
            // Each lone '.' becomes a blank with its point, and "1." folds into 0x06 | 0x80. The
            // uncut result is not cut to eight bytes.
            Assert.Equal(new byte[] { 0x80, 0x06 | 0x80, 0x80, 0x40 }, SerialDashController.getUncutDataFromDefaultFont(".1..-").ToArray());
            // Ten characters give eight bytes; '8' and '9' are dropped.
            Assert.Equal(new byte[] { 0x3F, 0x06, 0x5B, 0x4F, 0x66, 0x6D, 0x7D, 0x07 }, SerialDashController.getDataFromDefaultFont("0123456789", false));
            // "1" turned by half a turn lights the left segments, in the last digit.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0x30 }, SerialDashController.getDataFromDefaultFont("1", true));
        }
    }
}
