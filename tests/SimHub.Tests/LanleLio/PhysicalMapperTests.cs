/*
 * Tests that PhysicalMapper turns a list of maps into physical LED colours. Each map covers a run
 * of physical indexes in the order given, reads an RPM LED or a button colour from an
 * LedDeviceState, applies its colour order and scales the result by the brightness it is set to
 * use. All tests share one state whose RPM LEDs are A to D and whose buttons are B and C, so every
 * expected value can be traced by hand. ConfigurablePhysicalMapper's text export and RepeatGroup's
 * offsetting are checked as well.
 */
using System.Drawing;
using System.Linq;
using LanleLio.Mapper;
using Xunit;

namespace SimHub.Tests.LanleLio
{
    public class PhysicalMapperTests
    {
        private static readonly Color A = Color.FromArgb(200, 100, 50);
        private static readonly Color B = Color.FromArgb(10, 20, 30);
        private static readonly Color C = Color.FromArgb(40, 60, 80);
        private static readonly Color D = Color.FromArgb(255, 255, 255);

        private static LedDeviceState State(double rpmBrightness = 1, double buttonsBrightness = 1)
        {
            // The RPM LEDs are A, B, C, D and the buttons are B, C; both brightnesses default to
            // 1, so tests that omit them see unscaled colours.
            return new LedDeviceState(new[] { A, B, C, D }, new[] { B, C }, null, null, null, rpmBrightness, buttonsBrightness);
        }

        [Fact]
        public void EachPhysicalLedShowsItsSourceInMapOrderWithItsColourOrderAndBrightness()
        {
            var mapper = new PhysicalMapper(
                new LedRangeMap(0, 2),
                new ButtonMap(0, ColorOrder.GRB),
                new IgnoreMap(),
                new ReversedLedRangeMap(3, 2));

            var state = State(rpmBrightness: 0.5);

            // Two, one, one and two LEDs from the four maps make 6.
            Assert.Equal(6, mapper.GetPhysicalLedCount());
            // A at RPM brightness 0.5: (200,100,50) halves to (100,50,25).
            Assert.Equal(Color.FromArgb(100, 50, 25).ToArgb(), mapper.GetColor(0, state).ToArgb());
            Assert.Equal(Color.FromArgb(5, 10, 15).ToArgb(), mapper.GetColor(1, state).ToArgb());
            // Button 0 at full button brightness, green and red swapped on the wire.
            Assert.Equal(Color.FromArgb(20, 10, 30).ToArgb(), mapper.GetColor(2, state).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), mapper.GetColor(3, state).ToArgb());
            // The reversed range starts at LED 3, so physical 4 shows D; 255 × 0.5 = 127.5 is
            // expected as 127.
            Assert.Equal(Color.FromArgb(127, 127, 127).ToArgb(), mapper.GetColor(4, state).ToArgb());
            // Next comes LED 2, which is C, halved to (20,30,40).
            Assert.Equal(Color.FromArgb(20, 30, 40).ToArgb(), mapper.GetColor(5, state).ToArgb());
            // Past the last map, and with brightness ignored.
            Assert.Equal(Color.Black.ToArgb(), mapper.GetColor(6, state).ToArgb());
            // The third argument true leaves brightness out, giving A unchanged.
            Assert.Equal(A.ToArgb(), mapper.GetColor(0, state, true).ToArgb());
        }

        [Fact]
        public void BrightnessSourceChoosesWhichBrightnessScalesTheLed()
        {
            var mapper = new PhysicalMapper(
                new LedRangeMap(0, 1, BrightnessSource.Fixed100),
                new LedRangeMap(0, 1, BrightnessSource.ButtonboardBrightness),
                new ButtonMap(0, ColorOrder.RGB, BrightnessSource.MainBrightness));

            var state = State(rpmBrightness: 0.5, buttonsBrightness: 0.1);

            Assert.Equal(A.ToArgb(), mapper.GetColor(0, state).ToArgb());
            // Buttonboard brightness 0.1 on A turns (200,100,50) into (20,10,5).
            Assert.Equal(Color.FromArgb(20, 10, 5).ToArgb(), mapper.GetColor(1, state).ToArgb());
            // Button 0 (B) is scaled by the main brightness 0.5, not by its own 0.1.
            Assert.Equal(Color.FromArgb(5, 10, 15).ToArgb(), mapper.GetColor(2, state).ToArgb());
        }

        [Fact]
        public void EncoderPointerShowsTheSelectedButtonOnlyWhileTheEncoderIsAtItsPosition()
        {
            var mapper = new PhysicalMapper(new ButtonEncoderPositionMap(0, 1, 3, 1));
            var state = State();

            // An encoder array whose second entry is 3 shows button 1 (C); any other value there,
            // or no array, shows button 0 (B).
            Assert.Equal(C.ToArgb(), mapper.GetColor(0, state, new[] { -1, 3 }).ToArgb());
            Assert.Equal(B.ToArgb(), mapper.GetColor(0, state, new[] { -1, 2 }).ToArgb());
            Assert.Equal(B.ToArgb(), mapper.GetColor(0, state).ToArgb());
            Assert.True(mapper.ContainsButton(0));
            Assert.False(mapper.ContainsTelemetry(0));
        }

        [Fact]
        public void ConfigurableMapperExportsEachEntryAsItsMap()
        {
            var mapper = new ConfigurablePhysicalMapper();
            mapper.Map.Add(new ConfigurableMap(MappingKind.Led, 0));
            mapper.Map.Add(new ConfigurableMap(MappingKind.Matrix, 2));

            // The entries are joined with a comma and CRLF.
            Assert.Equal("new LedMap(0),\r\nnew MatrixMap(2)", mapper.GetString());
        }

        [Fact]
        public void RepeatGroupShiftsEachRepetitionPastTheLastOne()
        {
            var mapper = new PhysicalMapper(new RepeatGroup(new LedRangeMap(0, 2), 2));
            var state = State();

            // The second repetition starts after LED 1, so it reads LEDs 2 and 3, which are C and
            // D.
            Assert.Equal(new[] { A, B, C, D }, new[] { 0, 1, 2, 3 }.Select(i => mapper.GetColor(i, state)).ToArray());
        }
    }
}
