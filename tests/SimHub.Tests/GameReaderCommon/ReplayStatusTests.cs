using System;
using System.IO;
using GameReaderCommon;
using GameReaderCommon.Replays;
using TaltaZa;
using Xunit;

namespace SimHub.Tests.GameReaderCommon
{
    public class ReplayStatusTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), "ReplayStatusTests" + Guid.NewGuid().ToString("N") + ".telemetry");

        /// <summary>
        /// Only the metadata file written beside the replay is removed; the test never writes the
        /// replay file itself.
        /// </summary>
        public void Dispose()
        {
            File.Delete(file + ".metadata");
        }

        [Fact]
        public void CommentOfReplayIsSavedBesideIt()
        {
            var status = new ReplayStatus { FileName = file };
            status.Metadata = new ReplayMetadata { IsEmpty = true };

            status.Metadata.Description = "wet track";

            Assert.Equal("wet track", (file + ".metadata").FromJsonFile<ReplayMetadata>().Description);
        }
    }
}
