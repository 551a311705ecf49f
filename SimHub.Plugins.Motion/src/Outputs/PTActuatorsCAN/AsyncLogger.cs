using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace SimHub.Plugins.Motion.Outputs.PTActuatorsCAN
{
    /// <summary>
    /// Appends lines to a log file from a background thread, so the caller never waits on the disk.
    /// </summary>
    public class AsyncLogger : IDisposable
    {
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        private readonly Thread writer;

        public AsyncLogger(string path)
        {
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            writer = new Thread(() =>
            {
                // The writer opens the file in append mode, so earlier content is kept.
                using (var stream = new StreamWriter(path, true))
                {
                    foreach (var line in lines.GetConsumingEnumerable())
                    {
                        stream.WriteLine(line);
                        // The writer flushes only once the queue is drained, so a burst of lines
                        // costs one flush and the last line of each burst reaches the disk.
                        if (lines.Count == 0)
                            stream.Flush();
                    }
                }
            }) { IsBackground = true, Name = "AsyncLogger" };
            writer.Start();
        }

        public void Log(string line)
        {
            // Lines logged after Dispose are dropped.
            if (!lines.IsAddingCompleted)
                lines.Add(line);
        }

        public void Dispose()
        {
            lines.CompleteAdding();
            // Join returns only after every queued line is written and the file is closed.
            writer.Join();
        }
    }
}
