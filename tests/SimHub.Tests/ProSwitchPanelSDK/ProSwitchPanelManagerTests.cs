using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Threading;
using HidLibraryPSP;
using ProSwitchPanelSDK;
using ProSwitchPanelSDK.ButtonEffects;
using ProSwitchPanelSDK.Models;
using Xunit;

namespace SimHub.Tests.ProSwitchPanelSDK
{
    public class ProSwitchPanelManagerTests
    {
        /// <summary>
        /// Polls every 10 ms until done or 20 seconds pass. Returns the last value either way, so
        /// the assert shows what arrived.
        /// </summary>
        private static T Within<T>(Func<T> poll, Func<T, bool> done)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            T value = poll();
            while (!done(value) && DateTime.UtcNow < until)
            {
                Thread.Sleep(10);
                value = poll();
            }
            return value;
        }

        private static byte[] ColorPacket(int group, bool display, uint brightness, Color c)
        {
            // The colour goes out in blue, green, red order. Brightness is added to 0xE0.
            var p = new byte[] { 0xFF, 0xAB, 0x43, (byte)group, (byte)(display ? 1 : 0), (byte)(0xE0 + brightness), c.B, c.G, c.R, 0, 0, 0 };
            // The last byte is the sum of the first 11, truncated to a byte. For example 0xFF +
            // 0xAB + 0x52 = 0x1FC gives 0xFC.
            p[11] = (byte)p.Take(11).Sum(b => b);
            return p;
        }

        [Fact]
        public void ConnectWritesAllColoursThenChangesAndRaisesButtonEvents()
        {
            // Only the panel whose serial is asked for gets any writes. "OTHER" must stay
            // untouched.
            var other = new TestPanelDevice("OTHER");
            var panel = new TestPanelDevice("PSP-1", 3222);
            // Tests in this class share this static list, and each clears it in finally.
            lock (HidFastReadEnumerator.PluggedDevices)
                HidFastReadEnumerator.PluggedDevices.AddRange(new[] { other, panel });
            var manager = new ProSwitchPanelManager("PSP-1");
            try
            {
                var events = new BlockingCollection<(int, bool)>();
                manager.ButtonStateChanged += (s, e) => events.Add((e.ButtonIndex, e.Pressed));
                // Set before Start, so red goes out in the first forced write.
                manager.SetColor(0, Color.Red, 20);

                manager.Start();

                Assert.True(manager.IsConnected);
                Assert.Equal("PSP-1", manager.ConnectedDeviceSerialNumber);
                Assert.Empty(other.Written);
                var first = panel.TakeWritten();
                // Forced write of all 20 LEDs, shown at the last one; logical button 0 is LED group 5.
                Assert.Equal(20, first.Length);
                Assert.Equal(ColorPacket(5, false, 20, Color.Red), first.Single(p => p[3] == 5));
                Assert.Equal(1, first.Count(p => p[4] == 1));
                Assert.Equal(1, first.Last()[4]);

                // Only the changed LED goes out: logical 5 (x 1, y 1) is LED group 7; brightness stops at 31.
                manager.SetColor(1, 1, Color.Blue, 40);
                var next = Within(() => panel.Written.ToArray(), w => w.Length > 0);
                Assert.Equal(new[] { ColorPacket(7, true, 31, Color.Blue) }, next);

                // Native button 4 (data byte 2, bit 4) is logical button 0.
                panel.Press(4);
                Assert.True(events.TryTake(out var press, 20000));
                Assert.Equal((0, true), press);
                panel.Press();
                Assert.True(events.TryTake(out var release, 20000));
                Assert.Equal((0, false), release);
            }
            finally
            {
                manager.Dispose();
                lock (HidFastReadEnumerator.PluggedDevices)
                    HidFastReadEnumerator.PluggedDevices.Clear();
            }
            // Dispose hands the panel back to its firmware settings.
            var restore = new byte[] { 0xFF, 0xAB, 0x52, 0, 0, 0, 0, 0, 0, 0, 0, 0xFC };
            Assert.Equal(restore, panel.Written.Last());
        }

        [Fact]
        public void SerialNumbersListEveryAttachedPanel()
        {
            lock (HidFastReadEnumerator.PluggedDevices)
                HidFastReadEnumerator.PluggedDevices.AddRange(new[] { new TestPanelDevice("A"), new TestPanelDevice("B", 3222), new TestPanelDevice("", 3222) });
            try
            {
                Assert.Equal(new[] { "A", "B" }, ProSwitchPanelManager.GetSerialNumbers());
            }
            finally
            {
                lock (HidFastReadEnumerator.PluggedDevices)
                    HidFastReadEnumerator.PluggedDevices.Clear();
            }
        }

        [Fact]
        public void DimmingEffectPassesBeforeItsStartAndDropsOutAfterItsDuration()
        {
            var definition = new ColorDefinition { Color = Color.FromArgb(200, 100, 50), Brightness = 20 };
            // An effect that starts in a minute leaves the colour as it is.
            definition.AddEffect(new DimmingEffect(DateTime.Now.AddMinutes(1)));
            Assert.Equal(new ColorState(Color.FromArgb(200, 100, 50), 20), definition.GetColorState(0, 0));
            Assert.Single(definition.Effects);

            // A newer effect of the same kind replaces the older; once expired it is removed.
            definition.AddEffect(new DimmingEffect(DateTime.Now.AddSeconds(-1)));
            Assert.Equal(new ColorState(Color.FromArgb(200, 100, 50), 20), definition.GetColorState(0, 0));
            Assert.Empty(definition.Effects);
        }
    }
}
