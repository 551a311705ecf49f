// Stand-in for iRacingSDK.iRacing (outside assembly, no package): polls the iRacing memory map on a
// background thread and raises NewData with each new sample (new tick count).
using System;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace iRacingSDK
{
    public static class iRacing
    {
        private static readonly object sync = new object();
        private static Thread thread;
        private static volatile bool listening;

        public static event Action<DataSample> NewData;

        /// <summary>How often the map is read, in milliseconds (iRacing writes at 60 Hz).</summary>
        private const int PollIntervalMs = 16;

        public static void StartListening()
        {
            lock (sync)
            {
                if (listening) return;
                listening = true;
                thread = new Thread(Listen) { IsBackground = true, Name = "iRacingSDK" };
                thread.Start();
            }
        }

        public static void StopListening()
        {
            lock (sync)
            {
                listening = false;
            }
        }

        private static void Listen()
        {
            SessionData session = null;
            var lastTick = int.MinValue;
            while (listening)
            {
                try
                {
                    using (var map = MemoryMappedFile.OpenExisting(DataFeed.MemMapFileName, MemoryMappedFileRights.Read))
                    using (var view = map.CreateViewStream(0, 0, MemoryMappedFileAccess.Read))
                    {
                        while (listening)
                        {
                            var memory = new byte[view.Length];
                            view.Position = 0;
                            var read = 0;
                            while (read < memory.Length)
                            {
                                var n = view.Read(memory, read, memory.Length - read);
                                if (n <= 0) break;
                                read += n;
                            }
                            var sample = DataFeed.ReadSample(memory, session);
                            var tick = sample == null ? lastTick : MaxTick(memory);
                            if (sample != null && tick != lastTick)
                            {
                                lastTick = tick;
                                session = sample.SessionData;
                                NewData?.Invoke(sample);
                            }
                            Thread.Sleep(PollIntervalMs);
                        }
                    }
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        private static int MaxTick(byte[] memory)
        {
            var numBuf = Math.Min(BitConverter.ToInt32(memory, 32), 4);
            var best = int.MinValue;
            for (int i = 0; i < numBuf; i++)
            {
                best = Math.Max(best, BitConverter.ToInt32(memory, 48 + i * 16));
            }
            return best;
        }
    }
}
