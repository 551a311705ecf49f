using System;
using System.IO;
using CrewChiefV4.rFactor2_V2.sharedMemoryReaders;
using GTR2SharedMemory.GTR2Data;

namespace RenbeLia.GTR2IW
{
    /// <summary>
    /// Reads the three buffers the GTR2 shared memory map plugin publishes (telemetry, scoring,
    /// extended) into one GTR2StructWrapper. The maps are opened on first read and kept; a missing
    /// map throws FileNotFoundException, which the manager takes as "not running". A buffer caught
    /// mid-write (its begin and end version counters differ) throws GameDataCorruptionException
    /// (039), which the manager skips without dropping the last good sample.
    /// </summary>
    public class GTR2SharedMemoryReader : IDisposable
    {
        public class GTR2StructWrapper
        {
            public GTR2Telemetry telemetry;
            public GTR2Scoring scoring;
            public GTR2Extended extended;
        }

        private readonly MappedBuffer<GTR2Telemetry> telemetryBuffer = new MappedBuffer<GTR2Telemetry>(GTR2Constants.MM_TELEMETRY_FILE_NAME);
        private readonly MappedBuffer<GTR2Scoring> scoringBuffer = new MappedBuffer<GTR2Scoring>(GTR2Constants.MM_SCORING_FILE_NAME);
        private readonly MappedBuffer<GTR2Extended> extendedBuffer = new MappedBuffer<GTR2Extended>(GTR2Constants.MM_EXTENDED_FILE_NAME);

        public object ReadGameData(bool forSpotter)
        {
            if (!telemetryBuffer.Connect() || !scoringBuffer.Connect() || !extendedBuffer.Connect())
            {
                throw new FileNotFoundException("GTR2 shared memory is not published");
            }

            var telemetry = telemetryBuffer.GetMappedData();
            var scoring = scoringBuffer.GetMappedData();
            var extended = extendedBuffer.GetMappedData();

            if (telemetry.mVersionUpdateBegin != telemetry.mVersionUpdateEnd
                || scoring.mVersionUpdateBegin != scoring.mVersionUpdateEnd
                || extended.mVersionUpdateBegin != extended.mVersionUpdateEnd)
            {
                throw new RfactorReader.GameDataCorruptionException();
            }

            return new GTR2StructWrapper { telemetry = telemetry, scoring = scoring, extended = extended };
        }

        public void Dispose()
        {
            telemetryBuffer.Dispose();
            scoringBuffer.Dispose();
            extendedBuffer.Dispose();
        }
    }
}
