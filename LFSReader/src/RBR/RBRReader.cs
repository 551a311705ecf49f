using System;
using System.Diagnostics;
using System.Linq;

namespace RBR
{
    /// <summary>
    /// Finds the running game process and returns one sample per Read. Only whether the game runs
    /// is known here: where the game keeps the other values in its memory is not given anywhere in
    /// this program, so they keep their defaults (the NGP reader fills its own from UDP).
    /// </summary>
    public class RBRReader : IDisposable
    {
        public static readonly string[] ProcessNames = { "RichardBurnsRally_SSE", "RichardBurnsRally" };

        private readonly Stopwatch clock = Stopwatch.StartNew();
        private Process process;
        private DateTime lastSearch = DateTime.MinValue;

        public RBRData Read()
        {
            var data = new RBRData { AquisitionTimeStamp = clock.Elapsed };
            try
            {
                if (process != null && process.HasExited)
                {
                    process.Dispose();
                    process = null;
                }
                // The process list is searched at most once a second.
                if (process == null && (DateTime.Now - lastSearch).TotalSeconds >= 1)
                {
                    lastSearch = DateTime.Now;
                    process = ProcessNames.SelectMany(Process.GetProcessesByName).FirstOrDefault();
                }
            }
            catch
            {
                process = null;
            }
            data.IsRunning = process != null;
            return data;
        }

        public void Dispose()
        {
            process?.Dispose();
            process = null;
        }
    }
}
