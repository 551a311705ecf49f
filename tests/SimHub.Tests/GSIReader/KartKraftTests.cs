using System;
using GSIReader.KartCraft;
using Xunit;

namespace SimHub.Tests.GSIReader
{
    public class KartKraftTests
    {
        /// <summary>
        /// A frame as the game serialises it: root offset, the frame's vtable and table, then the
        /// dash's vtable and table; the frame carries a timestamp and a dash, no motion.
        /// </summary>
        private static byte[] FrameWithDash(float timestamp, float speed, float rpm, sbyte gear)
        {
            var b = new byte[56];
            void Int(int at, int v) => BitConverter.GetBytes(v).CopyTo(b, at);
            void Short(int at, short v) => BitConverter.GetBytes(v).CopyTo(b, at);
            void Float(int at, float v) => BitConverter.GetBytes(v).CopyTo(b, at);

            Int(0, 16);                                    // root: frame table at 16
            Short(4, 10); Short(6, 12);                    // frame vtable: size, table size
            Short(8, 4); Short(10, 0); Short(12, 8);       // timestamp at +4, no motion, dash at +8
            Int(16, 16 - 4);                               // frame table -> its vtable
            Float(20, timestamp);
            Int(24, 40 - 24);                              // dash table at 40
            Short(28, 10); Short(30, 16);                  // dash vtable: size, table size
            Short(32, 4); Short(34, 8); Short(36, 12);     // speed, rpm, gear
            Int(40, 40 - 28);                              // dash table -> its vtable
            Float(44, speed);
            Float(48, rpm);
            b[52] = unchecked((byte)gear);
            return b;
        }

        [Fact]
        public void FrameBecomesTheDataWithOnlyTheSectionsItCarries()
        {
            using (var reader = new KartKraftReader(GameLink.FreeUdpPort()))
            {
                var data = reader.Convert(FrameWithDash(12.5f, 20f, 11500f, 3));

                Assert.Equal(12.5f, data.Timestamp);
                Assert.Equal(20f, data.Dash.Speed);
                Assert.Equal(11500f, data.Dash.Rpm);
                Assert.Equal(3, data.Dash.Gear);
                Assert.Null(data.Motion);
                Assert.True(reader.LastDash.HasValue);
                Assert.False(reader.LastMotion.HasValue);
            }
        }
    }
}
