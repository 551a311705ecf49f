using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;
using GameReaderCommon;
using GameReaderCommon.Replays;
using Xunit;

namespace SimHub.Tests.GameReaderCommon
{
    public class ReplayTests : IDisposable
    {
        public class Frame
        {
            public double Speed { get; set; }
            public string Gear { get; set; }
        }

        /// <summary>
        /// The "game" subfolder below is not created by the test, so the writer has to create it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "grc-replay-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        [Fact]
        public void AWrittenReplayIsReadBack()
        {
            var file = Path.Combine(folder, "game", "test.telemetry.json");
            var writer = new ReplayWriter<Frame>(file, new string[0], 0, null, new ReplayMetadata { CarModel = "Car" });
            for (int i = 0; i < 4; i++)
            {
                writer.Write(new Frame { Speed = i * 10, Gear = i.ToString() });
            }
            // Close has to finish the index before ReplayIndexReader can open the file.
            writer.Close();

            // ReplayReader itself needs WPF (its status carries a preview image), so the records
            // are read here through the index reader it uses, and decoded as it does.
            var index = new ReplayIndexReader(file);
            Assert.True(index.HasIndex);
            var read = new List<string>();
            for (int i = 0; i < index.RecordCount; i++)
            {
                // Each record is the frame's JSON, deflate-compressed; Decode reverses that.
                var frame = Decode(index.ReadData(index.ReadEntry(i)));
                read.Add(frame.Gear + "@" + frame.Speed);
            }
            index.Close();

            // The records come back in write order: gear i at speed i * 10.
            Assert.Equal(new[] { "0@0", "1@10", "2@20", "3@30" }, read);
        }

        [Fact]
        public void ACaptureArrivingAfterCloseIsIgnored()
        {
            var file = Path.Combine(folder, "game", "late.telemetry.json");
            var writer = new ReplayWriter<Frame>(file, new string[0], 0);
            writer.Write(new Frame { Speed = 1, Gear = "1" });
            // Close runs first, so the CaptureReady call below meets a closed writer; the test
            // passes as long as that call does not throw.
            writer.Close();

            // A capture callback that waited on the lock while Close ran.
            writer.CaptureReady(new byte[] { 1, 2, 3 });
        }

        private static Frame Decode(byte[] data)
        {
            using (var stream = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var text = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<Frame>(text.ReadToEnd());
            }
        }
    }
}
