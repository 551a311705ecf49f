using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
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

        private MemoryMappedFile telemetryMap;
        private MemoryMappedFile scoringMap;
        private MemoryMappedFile extendedMap;

        public object ReadGameData(bool forSpotter)
        {
            telemetryMap = telemetryMap ?? MemoryMappedFile.OpenExisting(GTR2Constants.MM_TELEMETRY_FILE_NAME);
            scoringMap = scoringMap ?? MemoryMappedFile.OpenExisting(GTR2Constants.MM_SCORING_FILE_NAME);
            extendedMap = extendedMap ?? MemoryMappedFile.OpenExisting(GTR2Constants.MM_EXTENDED_FILE_NAME);

            var telemetry = Read<GTR2Telemetry>(telemetryMap);
            var scoring = Read<GTR2Scoring>(scoringMap);
            var extended = Read<GTR2Extended>(extendedMap);

            if (telemetry.mVersionUpdateBegin != telemetry.mVersionUpdateEnd
                || scoring.mVersionUpdateBegin != scoring.mVersionUpdateEnd
                || extended.mVersionUpdateBegin != extended.mVersionUpdateEnd)
            {
                throw new RfactorReader.GameDataCorruptionException();
            }

            return new GTR2StructWrapper { telemetry = telemetry, scoring = scoring, extended = extended };
        }

        private static T Read<T>(MemoryMappedFile map)
        {
            int size = Marshal.SizeOf(typeof(T));
            var bytes = new byte[size];
            using (var view = map.CreateViewStream(0, 0, MemoryMappedFileAccess.Read))
            {
                int read = 0, r;
                while (read < size && (r = view.Read(bytes, read, size - read)) > 0) read += r;
            }
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        public void Dispose()
        {
            telemetryMap?.Dispose();
            scoringMap?.Dispose();
            extendedMap?.Dispose();
            telemetryMap = scoringMap = extendedMap = null;
        }
    }
}
