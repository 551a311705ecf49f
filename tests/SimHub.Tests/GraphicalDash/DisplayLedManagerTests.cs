using System.Drawing;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using Xunit;

namespace SimHub.Tests.GraphicalDash
{
    /// <summary>
    /// LedsGenericManager, which every LED device manager (PSE) derives from: it opens the driver GetDriver
    /// finds, sends it each state, drops it when it disconnects, and limits reopening.
    /// </summary>
    public class DisplayLedManagerTests
    {
        /// <summary>
        /// IsConnected can be turned off to drop the driver. Sent keeps the last state, and
        /// Disposed shows the manager let go of it.
        /// </summary>
        private class FakeDriver : ILedButtonsDriver
        {
            public bool IsConnected { get; set; } = true;
            public LedDeviceState Sent;
            public bool Disposed;
            public bool SendLeds(LedDeviceState state, bool forceRefresh) { Sent = state; return true; }
            public void Clear() { }
            public void Dispose() => Disposed = true;
        }

        private class Manager : LedsGenericManager<ILedButtonsDriver>
        {
            public FakeDriver Next;
            public int Opens;
            public int? Attempts;
            /// <summary>
            /// Counts every open. A null Next makes the open fail.
            /// </summary>
            public override ILedButtonsDriver GetDriver() { Opens++; return Next; }
            /// <summary>
            /// Zero, so a reopen is tried on the very next Display without waiting.
            /// </summary>
            public override double ReConnectIntervalSeconds => 0;
            public override int? ReConnectAttempts => Attempts;
        }

        /// <summary>
        /// Only the LED colours are given; every other part of the state is null.
        /// </summary>
        private static void Display(Manager m, params Color[] leds) => m.Display(() => leds, null, null, null, null, null, false);

        [Fact]
        public void StateReachesTheDriverAndADisconnectedDriverIsDroppedAndReopened()
        {
            var first = new FakeDriver();
            var m = new Manager { Next = first };
            int connects = 0, disconnects = 0;
            m.OnConnect += (s, e) => connects++;
            m.OnDisconnect += (s, e) => disconnects++;

            Display(m, Color.Red, Color.Blue);
            Assert.Equal(new[] { Color.Red, Color.Blue }, first.Sent.LedsState);
            Assert.True(m.IsConnected());
            Assert.Equal(1, connects);

            first.IsConnected = false;
            var second = new FakeDriver();
            m.Next = second;
            // This call drops and disposes the disconnected driver without sending it the new
            // state. The replacement is opened on the following call.
            Display(m, Color.Green);
            Assert.True(first.Disposed);
            Assert.Equal(1, disconnects);
            Assert.Equal(new[] { Color.Red, Color.Blue }, first.Sent.LedsState);

            Display(m, Color.Green);
            Assert.Equal(new[] { Color.Green }, second.Sent.LedsState);
            Assert.Equal(2, connects);
        }

        [Fact]
        public void OpeningStopsAfterTheAllowedAttemptsUntilDetectionIsReset()
        {
            // Next stays null, so every open fails: five displays with two allowed attempts open
            // only twice.
            var m = new Manager { Attempts = 2 };
            for (var i = 0; i < 5; i++)
                Display(m, Color.Red);
            Assert.Equal(2, m.Opens);

            // After the reset, opening is tried again and the third open succeeds.
            m.ResetDetection();
            m.Next = new FakeDriver();
            Display(m, Color.Red);
            Assert.Equal(3, m.Opens);
            Assert.True(m.IsConnected());
        }
    }
}
