/*
 * Tests TaltaZa helpers one at a time: moving averages bounded by time or by sample count, a JSON
 * hex converter, signal shapes, EDID parsing and monitor matching, serial port descriptions, a
 * wrapping queue, colour brightness, file-dialog filters, a device index, log containers and the
 * dispatcher appender, the Wu quantizer, a dispatcher debouncer and a file watcher. Inputs are
 * built by hand, sometimes through a private constructor, and results are checked against worked
 * numbers. The debounce test runs its own STA thread with a dispatcher frame. The watcher tests
 * work in a throwaway temp folder.
 */
using System;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;
using TaltaZa;
using TaltaZa.DeviceInformations;
using TaltaZa.Extensions;
using TaltaZa.MonitorExtendedInfos;
using TaltaZa.PngQuantitizer;
using TaltaZa.Queues;
using TaltaZa.Serial;
using TaltaZa.Shell;
using TaltaZa.Signal;
using TaltaZa.WPF.Log;
using Xunit;

namespace SimHub.Tests.TaltaZa
{
    using SignalGenerator = global::TaltaZa.Signal.SignalGenerator; // not the loose SignalGenerator of 028, which SimHub.Tests sees
    public class TaltaZaTests
    {
        [Fact]
        public void MotionAverageDropsSamplesOlderThanTheWindow()
        {
            // MaxTimeMs bounds how old a sample may be. The second Enqueue argument is the
            // sample's time in seconds.
            var average = new TimeMovingAverageMotion { MaxTimeMs = 1000 };
            average.Enqueue(10, 0.0);
            average.Enqueue(20, 0.5);
            // Both samples are inside the window, so the average is (10 + 20) / 2 = 15.
            Assert.Equal(15, average.CurrentAverage, 6);
            // At 1.2 s the sample taken at 0 s is 1200 ms old and leaves the window.
            average.Enqueue(60, 1.2);
            Assert.Equal(2, average.Count);
            // The sample at 0.5 s is 700 ms old and stays, so the average is (20 + 60) / 2 = 40.
            Assert.Equal(40, average.CurrentAverage, 6);
        }

        [Fact]
        public void AverageKeepsAtMostMaxSamples()
        {
            var average = new TimeMovingAverage { MaxSamples = 2 };
            average.Enqueue(1);
            average.Enqueue(2);
            average.Enqueue(6);
            Assert.Equal(2, average.Count);
            // Only the last two samples are kept, so the average is (2 + 6) / 2 = 4.
            Assert.Equal(4, average.CurrentAverage, 6);
        }

        class HexHolder
        {
            /// <summary>
            /// The converter is applied to this one property, which the hex tests serialize.
            /// </summary>
            [JsonConverter(typeof(IntAsHexConverter))]
            public int Value { get; set; }
        }

        [Fact]
        public void IntAsHexConverterWritesPaddedHexAndReadsItBack()
        {
            // 0x123 is written as a string with a 0x prefix, padded to four hex digits.
            Assert.Equal("{\"Value\":\"0x0123\"}", JsonConvert.SerializeObject(new HexHolder { Value = 0x123 }));
            // A leading minus is accepted before 0x, so -0x10 reads as -16.
            Assert.Equal(-16, JsonConvert.DeserializeObject<HexHolder>("{\"Value\":\"-0x10\"}").Value);
            // Text without the prefix is still read as hex, so "10" gives 16.
            Assert.Equal(16, JsonConvert.DeserializeObject<HexHolder>("{\"Value\":\"10\"}").Value);
            // A boolean token is rejected with Json.NET's serialization exception.
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<HexHolder>("{\"Value\":true}"));
        }

        [Fact]
        public void IntAsHexConverterReadsBackTheNegativeValueItWrites()
        {
            var json = JsonConvert.SerializeObject(new HexHolder { Value = -16 });
            // A negative value is written as a minus sign followed by the hex of its magnitude, so
            // it reads back unchanged.
            Assert.Equal("{\"Value\":\"-0x10\"}", json);
            Assert.Equal(-16, JsonConvert.DeserializeObject<HexHolder>(json).Value);
        }

        [Fact]
        public void SignalGeneratorShapes()
        {
            var generator = new SignalGenerator(SignalType.Triangle) { Amplitude = 2, Offset = 1 };
            // With amplitude 2 and offset 1, the result 3 means the triangle's shape value is 1 at
            // a quarter period.
            Assert.Equal(3, generator.GetValue(0.25f), 4);
            generator.SignalType = SignalType.Sine;
            generator.Invert = true;
            // At a quarter period the sine is 1, and inverting it gives -1. Then -1 × 2 + 1 = -1.
            Assert.Equal(-1, generator.GetValue(0.25f), 4);
            generator.SignalType = SignalType.Sawtooth;
            generator.Invert = false;
            // A result of 2 means the sawtooth's shape value is 0.5 at a quarter period: 0.5 × 2 +
            // 1 = 2.
            Assert.Equal(2, generator.GetValue(0.25f), 4);
        }

        private static byte[] EdidWith(string model, string serial, uint numericSerial)
        {
            // Builds a 128-byte block with the header pattern at offset 0 and the numeric serial
            // at offset 12, as four bytes in the machine's byte order.
            var edid = new byte[128];
            new byte[] { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00 }.CopyTo(edid, 0);
            BitConverter.GetBytes(numericSerial).CopyTo(edid, 12);
            // Writes one display descriptor. The tag goes at offset+3, and 13 text bytes follow
            // from offset+5; the text ends with a newline and is padded with spaces.
            void Descriptor(int offset, byte tag, string text)
            {
                edid[offset + 3] = tag;
                var bytes = System.Text.Encoding.ASCII.GetBytes((text + "\n").PadRight(13));
                Array.Copy(bytes, 0, edid, offset + 5, 13);
            }
            // Marks the slot at 54 with a non-text value, so the parser has to skip it when it
            // looks for text.
            edid[54] = 0x1D; // a timing descriptor, not text
            // The model goes in the slot at 72 with tag 0xFC and the serial in the slot at 90 with
            // tag 0xFF, which is where the asserts below read them back from.
            if (model != null) Descriptor(72, 0xFC, model);
            if (serial != null) Descriptor(90, 0xFF, serial);
            return edid;
        }

        [Fact]
        public void EdidGivesModelAndSerial()
        {
            var edid = new Edid(EdidWith("DELL U2720Q", "ABC123", 42));
            Assert.Equal("DELL U2720Q", edid.Model);
            Assert.Equal("ABC123", edid.SerialNo);
            // With no serial text descriptor, SerialNo comes from the numeric serial written at
            // offset 12, as a decimal string.
            Assert.Equal("42", new Edid(EdidWith(null, null, 42)).SerialNo);
            var broken = EdidWith("X", null, 0);
            // Changing one header byte makes the constructor reject the block.
            broken[1] = 0;
            Assert.Throws<ArgumentException>(() => new Edid(broken));
        }

        [Fact]
        public void MonitorsAreMatchedBySerialThenByLocation()
        {
            // Monitor's constructor is not public, so it is called through reflection with twelve
            // arguments. Only serial, location and the x of both rectangles vary between calls.
            Monitor Make(string serial, string location, int x) =>
                (Monitor)Activator.CreateInstance(typeof(Monitor), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null,
                    new object[] { false, IntPtr.Zero, "\\\\.\\DISPLAY1", location, serial, "Generic", new Rectangle(x, 0, 100, 100), new Rectangle(x, 0, 100, 90), 96u, 96u, false, null }, null);

            // Every monitor here has the device name DISPLAY1, and its Number is 1.
            Assert.Equal(1, Make("A", "loc", 0).Number);
            // The asserts give the matching rules. The same serial matches despite a different
            // location and position. A serial on only one side never matches. Without serials, the
            // same location matches. With neither, only the same bounds match.
            Assert.True(Make("A", "loc1", 0).IsSameMonitorApproximate(Make("A", "loc2", 500)));
            Assert.False(Make("A", "loc", 0).IsSameMonitorApproximate(Make(null, "loc", 0)));
            Assert.True(Make(null, "loc", 0).IsSameMonitorApproximate(Make(null, "loc", 500)));
            Assert.True(Make(null, null, 0).IsSameMonitorApproximate(Make(null, null, 0)));
            Assert.False(Make(null, null, 0).IsSameMonitorApproximate(Make(null, null, 500)));
            // A character not allowed in file names is dropped, not replaced.
            Assert.Equal("AB", MonitorHelper.MakeValidFileName("A/B"));
        }

        [Fact]
        public void SerialPortDescriptionsOfOnePortCompareEqual()
        {
            var before = new[] { new SerialPortDescription("COM3", "Arduino") { iVID = 0x2341, iPID = 0x43 } };
            var after = new[]
            {
                new SerialPortDescription("com3", "Arduino Uno") { iVID = 0x2341, iPID = 0x43 },
                new SerialPortDescription("COM4", "CH340") { iVID = 0x1A86, iPID = 0x7523 },
            };
            // Except uses the description's equality. "com3" in another case and with a different
            // description equals "COM3", so only COM4 counts as added.
            var added = after.Except(before).ToList();
            Assert.Equal(new[] { "COM4" }, added.Select(p => p.PortName));
            // Matches takes the vendor id first and the product id second.
            Assert.True(added[0].Matches(0x1A86, 0x7523));
            // CompleteName joins the port name and the description with " - ".
            Assert.Equal("COM4 - CH340", added[0].CompleteName);
        }

        [Fact]
        public void IndexedQueueIndexesFromTheHeadAfterWrapping()
        {
            // Two dequeues followed by two enqueues move the tail past the end of the buffer into
            // the freed slots. The third enqueue then goes past capacity 4.
            var queue = new IndexedQueue<int>(4);
            for (int i = 1; i <= 4; i++) queue.Enqueue(i);
            queue.Dequeue();
            queue.Dequeue();
            queue.Enqueue(5);
            queue.Enqueue(6);
            queue.Enqueue(7);
            Assert.Equal(new[] { 3, 4, 5, 6, 7 }, queue.ToArray());
            // Indexing starts from the oldest item, so index 2 is 5 even after wrapping.
            Assert.Equal(5, queue[2]);
            Assert.Equal(7, queue[queue.Count - 1]);
        }

        [Fact]
        public void BrightnessScalesRgbOrLuminosityAndKeepsAlpha()
        {
            var color = Color.FromArgb(128, 200, 100, 50);
            // Plain scaling halves R, G and B (200 → 100, 100 → 50, 50 → 25) and keeps alpha at
            // 128.
            Assert.Equal(Color.FromArgb(128, 100, 50, 25), ColorBrightness.ApplyBrightness(color, 0.5));
            var dimmed = ColorBrightness.ApplyBrightness(Color.FromArgb(255, 0, 0), 0.5, preferHSL: true);
            // In HSL mode, pure red's lightness halves from 0.5 to 0.25, which gives R = 127.5,
            // rounded to 128.
            Assert.Equal(Color.FromArgb(255, 128, 0, 0), dimmed);
            // A factor above 1 returns the colour unchanged rather than brightening it.
            Assert.Equal(color, ColorBrightness.ApplyBrightness(color, 1.5));
        }

        [Fact]
        public void FileFilterGivesItsPatterns()
        {
            // In alternating name|pattern parts, each pattern part is split on commas, and all
            // patterns end up in one array.
            Assert.Equal(new[] { "*.json", "*.csv", "*.*" }, PathExtensions.GetExtensions("json file|*.json,*.csv|all files|*.*"));
            // A string with no '|' gives null rather than its one pattern.
            Assert.Null(PathExtensions.GetExtensions("*.json"));
        }
        [Fact]
        public void DeviceIndexFindsDevicesByVidPidAndInterfacePath()
        {
            // From takes the product id first and the vendor id second, the reverse of
            // FindByVidPid, as the interface path with vid_0483 and pid_0500 shows.
            var wheel = DeviceInformation.From(0x0500, 0x0483);
            wheel.InterfacePaths.Add(@"\\?\hid#vid_0483&pid_0500#1");
            var index = new DeviceIndex(new[] { wheel, DeviceInformation.From(0, 0x0483) });
            Assert.Same(wheel, index.FindByVidPid(0x0483, 0x0500).Single());
            // Looking up an interface path ignores case.
            Assert.Same(wheel, index.FindByInstanceIdOrInterfacePath(@"\\?\HID#VID_0483&PID_0500#1"));
            Assert.Empty(index.FindByVidPid(0x0483, 0));

            // CloneAndAdd returns a new index with the extra device and leaves the original index
            // as it was.
            var grown = index.CloneAndAdd(DeviceInformation.From(0x0500, 0x0483));
            Assert.Equal(2, grown.FindByVidPid(0x0483, 0x0500).Count);
            Assert.Single(index.FindByVidPid(0x0483, 0x0500));
        }

        [Fact]
        public void LogContainerKeepsItsLoggerEventsAndCountsErrors()
        {
            // The container keeps only events from the logger with this name.
            var container = new LogContainer("SimHub.Motion");
            var raised = 0;
            container.Logging += (s, e) => raised++;
            log4net.Core.LoggingEvent Event(string logger, log4net.Core.Level level) =>
                new log4net.Core.LoggingEvent(new log4net.Core.LoggingEventData { LoggerName = logger, Level = level, Message = "m" });

            container.Append(Event("SimHub.Motion", log4net.Core.Level.Error));
            container.Append(Event("SimHub.Motion", log4net.Core.Level.Info));
            container.Append(Event("Other", log4net.Core.Level.Error));
            for (int i = 0; i < 300; i++) container.Append(Event("SimHub.Motion", log4net.Core.Level.Debug));

            // Only an Error from the container's own logger is counted. The other logger's error
            // is ignored.
            Assert.Equal(1, container.ErrorsCount);
            // 302 = 1 error + 1 info + 300 debug events from its own logger. The foreign event
            // raises nothing.
            Assert.Equal(302, raised);
            // LastLogs is bounded: 302 events were appended and 201 are held.
            Assert.Equal(201, container.LastLogs.Count);
        }
        [Fact]
        public void DispatcherAppenderFeedsTheLogViewsAndChildContainers()
        {
            var child = new LogContainer("SimHub.Tests.Dispatch");
            // The child is attached to the shared appender and detached in finally, so later tests
            // do not feed it.
            LogDispatcherAppender.Instance.ChildAppenders.Add(child);
            var seen = 0;
            EventHandler<log4net.Core.LoggingEvent> handler = (s, e) => { if (e.LoggerName == "SimHub.Tests.Dispatch") seen++; };
            LogDispatcherAppender.Logging += handler;
            try
            {
                var log = log4net.LogManager.GetLogger("SimHub.Tests.Dispatch");
                log.Error("broken");
                // An event from another logger reaches the appender's own LastLogs but neither the
                // child nor the handler's count.
                log4net.LogManager.GetLogger("SimHub.Tests.Other").Info("other");
            }
            finally
            {
                LogDispatcherAppender.Logging -= handler;
                LogDispatcherAppender.Instance.ChildAppenders.Remove(child);
            }
            Assert.Equal(1, seen);
            Assert.Equal(1, child.ErrorsCount);
            Assert.Single(child.LastLogs);
            Assert.Contains(LogDispatcherAppender.LastLogs, e => e.LoggerName == "SimHub.Tests.Other");
        }
        [Fact]
        public void QuantizerKeepsFewColoursExactlyAndBoundsManyColours()
        {
            // Four colours, including a fully transparent one and a half-transparent one, each
            // fill a column two pixels high.
            var few = new Bitmap(4, 2, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            var colors = new[] { Color.FromArgb(255, 255, 0, 0), Color.FromArgb(255, 0, 0, 255), Color.FromArgb(0, 0, 0, 0), Color.FromArgb(128, 0, 255, 0) };
            for (int x = 0; x < 4; x++) { few.SetPixel(x, 0, colors[x]); few.SetPixel(x, 1, colors[x]); }
            using (var quantized = (Bitmap)new WuQuantizer().QuantizeImage(few))
            {
                Assert.Equal(System.Drawing.Imaging.PixelFormat.Format8bppIndexed, quantized.PixelFormat);
                // With this few colours, the palette holds each one exactly, alpha included.
                for (int x = 0; x < 4; x++) Assert.Equal(colors[x].ToArgb(), quantized.GetPixel(x, 1).ToArgb());
            }

            var many = new Bitmap(64, 64, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // The gradients give far more than 256 colours, so the palette can only approximate
            // them.
            for (int x = 0; x < 64; x++) for (int y = 0; y < 64; y++) many.SetPixel(x, y, Color.FromArgb(255, x * 4, y * 4, (x + y) * 2));
            byte[] png;
            // OptimizetoPng takes PNG bytes and returns the PNG bytes of an indexed image.
            using (var stream = new System.IO.MemoryStream()) { many.Save(stream, System.Drawing.Imaging.ImageFormat.Png); png = WuQuantizer.OptimizetoPng(stream.ToArray()); }
            using (var reloaded = new Bitmap(new System.IO.MemoryStream(png)))
            {
                Assert.Equal(System.Drawing.Imaging.PixelFormat.Format8bppIndexed, reloaded.PixelFormat);
                var original = many.GetPixel(40, 20);
                var reduced = reloaded.GetPixel(40, 20);
                // The summed R, G and B error at one sample pixel must stay within 24.
                Assert.InRange(Math.Abs(original.R - reduced.R) + Math.Abs(original.G - reduced.G) + Math.Abs(original.B - reduced.B), 0, 24);
            }
        }
        [Fact]
        public void DebounceRunsTheLastCallOnceAfterTheBurst()
        {
            var seen = new System.Collections.Generic.List<object>();
            Exception failure = null;
            // The work runs on its own STA thread because WPF dispatcher objects need one. Any
            // exception is stored and checked on the test thread.
            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                    var debouncer = new global::TaltaZa.WPF.DebounceDispatcher();
                    for (int i = 1; i <= 3; i++)
                    {
                        // Three calls arrive within 200 ms, and each replaces the pending one, so
                        // only the last, with argument 3, runs.
                        debouncer.Debounce(200, o => seen.Add(o), i, System.Windows.Threading.DispatcherPriority.Normal);
                    }
                    var frame = new System.Windows.Threading.DispatcherFrame();
                    // After 1000 ms the timer ends the frame, well after the 200 ms delay has
                    // fired.
                    var stop = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromMilliseconds(1000), System.Windows.Threading.DispatcherPriority.Normal, (s, e) => frame.Continue = false, dispatcher);
                    stop.Start();
                    // PushFrame runs this thread's dispatcher loop until the frame's Continue
                    // becomes false.
                    System.Windows.Threading.Dispatcher.PushFrame(frame);
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            // The 5 s join bounds the test if the frame never ends.
            Assert.True(thread.Join(5000));
            Assert.Null(failure);
            Assert.Equal(new object[] { 3 }, seen);
        }

        [Fact]
        public void SafeFileWatcherStillReportsAfterASubscriberThrew()
        {
            InTempFolder(file =>
            {
                using (var watcher = new SafeFileWatcher(file))
                using (var again = new System.Threading.ManualResetEventSlim())
                {
                    int calls = 0;
                    watcher.FileReady += (s, e) =>
                    {
                        // Only the first FileReady throws. Interlocked keeps the count exact if
                        // events come from more than one thread.
                        if (System.Threading.Interlocked.Increment(ref calls) == 1)
                            throw new InvalidOperationException("subscriber failed");
                        again.Set();
                    };
                    System.IO.File.WriteAllText(file, "1");
                    Assert.True(System.Threading.SpinWait.SpinUntil(() => calls > 0, 10000));
                    // There is a pause between the two writes. The second write's report must
                    // still arrive even though the first handler threw.
                    System.Threading.Thread.Sleep(500);

                    System.IO.File.WriteAllText(file, "2");
                    Assert.True(again.Wait(10000));
                }
            });
        }

        [Fact]
        public void SafeFileWatcherReportsAFileRenamedIntoPlace()
        {
            InTempFolder(file =>
            {
                // The file is written under a temporary name before the watcher starts, so only
                // the move makes the watched name appear.
                System.IO.File.WriteAllText(file + ".tmp", "1");
                using (var watcher = new SafeFileWatcher(file))
                using (var ready = new System.Threading.ManualResetEventSlim())
                {
                    watcher.FileReady += (s, e) => ready.Set();
                    System.IO.File.Move(file + ".tmp", file);
                    Assert.True(ready.Wait(5000));
                }
            });
        }

        /// <summary>
        /// Runs the test on a settings.json path in a new temp folder, deleted afterwards.
        /// </summary>
        private static void InTempFolder(Action<string> test)
        {
            // Each call gets a unique folder, so tests that use this helper never share files.
            var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SafeFileWatcher" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(folder);
            try
            {
                test(System.IO.Path.Combine(folder, "settings.json"));
            }
            finally
            {
                System.IO.Directory.Delete(folder, true);
            }
        }
    }
}
