/*
 * Writes serial traffic to a log file without blocking callers. Log, LogBytes, LogEvent and
 * LogSeparator only stamp an entry with the elapsed time of one stopwatch and put it on a
 * concurrent queue. A background loop started by the constructor drains the queue, merges
 * consecutive binary chunks of one direction into a single hex dump, and collapses runs of tagged
 * repeated messages. It writes through a writer that rolls to a new file every 20 MB. The buffer
 * and dedup fields are touched only by that loop, and Dispose stops it once the queue drains.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace System.IO.Ports
{
    public class AsyncSerialLogger : IDisposable
    {
        /// <summary>
        /// One-shot tags set by MarkNextBinaryDataKind, then consumed and reset to null and 0 by
        /// the next LogBytes call.
        /// </summary>
        public string? NextBinaryDataKind { get; private set; }
            public int MarkNextBinaryDedup { get; private set; }
        volatile bool _isDisposed = false;

        /// <summary>
        /// Tags only the very next LogBytes call. kind names a class of repeated message, and
        /// dedupLevel is how many consecutive blocks of that kind may be dropped after one is
        /// written.
        /// </summary>
        internal void MarkNextBinaryDataKind(string kind, int dedupLevel)
        {
            NextBinaryDataKind = kind;
            MarkNextBinaryDedup = dedupLevel;
        }
        /// <summary>
        /// GetString receives the timestamp of the last written entry so headers can show the gap.
        /// A null or empty result means nothing is written.
        /// </summary>
        public interface ILogEntry
        {
            String? GetString(DateTime?_lastFlushedUtc);
        }
        /// <summary>
        /// Queued by LogSeparator. The loop reacts to it by flushing pending binary data and never
        /// passes it to WriteEntry.
        /// </summary>
        private class EmptyLogEntry : ILogEntry
        {
            public string? GetString(DateTime?_lastFlushedUtc)
            {
                return null;
            }
        }
        private class TextLogEntryBase : LogEntryBase
        {
            public string Content { get; }

            public TextLogEntryBase(TimeSpan elapsed, DateTime referencedate, string? direction, string content)
                : base(elapsed, referencedate, direction)
            {
                Content = content;
            }
            
            /// <summary>
            /// Every line of the content gets the full header and direction tag; for example,
            /// direction tx with content a, newline, b yields two lines ending in [TX] a and [TX]
            /// b. A trailing newline adds an empty tagged line, and a lone carriage return isn't a
            /// split point.
            /// </summary>
            public override string? GetString(DateTime? _lastFlushedUtc)
            {
                var header = GetLineHeader(_lastFlushedUtc);

                string dir =
                    Direction == null
                        ? ""
                        : "[" + Direction.ToUpper() + "] ";

                var parts = Content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                var sb = new StringBuilder();
                foreach (var line in parts)
                {
                    sb.Append(header);
                    sb.Append(dir);
                    sb.AppendLine(line);
                }

                return sb.ToString();
            }
        }
        #region Logger Classes  
        private class BinaryLogEntry:LogEntryBase
        {
            public string? DeduplicationKind { get; internal set; }
            public int DeduplicationCount { get; internal set; } = 0;
            public BinaryLogEntry(TimeSpan elapsed, DateTime referencedate, string? direction, byte[] bytes)
                : base(elapsed, referencedate, direction) 
            { 
                Bytes = bytes; 
            }

            public byte[] Bytes { get; set; }  
            
            /// <summary>
            /// Hex dump at 65 bytes per line. The first line carries [DIR] and later lines carry
            /// spaces of the same width. The hex column is padded to 194 characters (65 × 3 − 1) so
            /// the ASCII column lines up. Bytes 32 to 126 print as themselves and all others as
            /// dots. For example, 70 bytes give a full line of 65 and a padded line of 5, while an
            /// empty array gives an empty string.
            /// </summary>
            public override String? GetString(DateTime?_lastFlushedUtc)
            {
                string dir = Direction?.ToUpper() ?? "";

                // per-line header
                string header = GetLineHeader(_lastFlushedUtc);

                var sb = new StringBuilder();

                int bytesPerLine = 65;
                for (int i = 0; i < Bytes.Length; i += bytesPerLine)
                {
                    string prefix = "[" + dir + "]";
                    if (i > 0) prefix = new string(' ', prefix.Length);

                    var chunk = Bytes.Skip(i).Take(bytesPerLine).ToArray();
                    string hex = string.Join(" ", chunk.Select(b => b.ToString("X2"))).PadRight(bytesPerLine * 3 - 1);
                    string ascii = new string(
                        chunk.Select(b => b >= 32 && b <= 126 ? (char)b : '.').ToArray()
                    ).PadRight(bytesPerLine, ' ');

                    sb.AppendFormat(
                        "{0}{1}{2} {3}{4}",
                        header,
                        prefix,
                        hex,
                        ascii,
                        Environment.NewLine
                    );
                }

                return sb.ToString();
            }
        }
        #endregion

        public void Log(string direction, string content)
        {
            if (_isDisposed) return;
            _logQueue.Enqueue(new TextLogEntryBase(_stopwatch.Elapsed, _starttime, direction, content));
        }

        /// <summary>
        /// Takes the one-shot tags and clears them before queuing. The array is stored as passed
        /// and read only when the loop formats it, so the caller must leave it unchanged
        /// afterwards.
        /// </summary>
        public void LogBytes(string direction, byte[] bytes)
        {
            if (_isDisposed) return;
            string? dedupkind = NextBinaryDataKind;
            int dedupCount = MarkNextBinaryDedup;

            NextBinaryDataKind = null;
            MarkNextBinaryDedup = 0;
            _logQueue.Enqueue(new BinaryLogEntry(_stopwatch.Elapsed, _starttime, direction, bytes) { DeduplicationKind = dedupkind, DeduplicationCount = dedupCount });
        }

        /// <summary>
        /// Forces the binary bytes gathered so far to be written as their own block.
        /// </summary>
        public void LogSeparator()
        {
            if (_isDisposed) return;
            _logQueue.Enqueue(new EmptyLogEntry());
        }
        
        /// <summary>
        /// Has no direction, so its lines carry no [DIR] tag. The loop writes it after a forced
        /// flush of pending binary data.
        /// </summary>
        public void LogEvent(string message)
        {
            if (_isDisposed) return;
            _logQueue.Enqueue(new TextLogEntryBase(_stopwatch.Elapsed, _starttime, null, message));
        }

        /// <summary>
        /// With rolling, the first file is the .001 variant of logFilePath; otherwise it is the
        /// path itself. Either way an existing file is truncated. If the file can't be opened, the
        /// exception propagates and no loop is started.
        /// </summary>
        public AsyncSerialLogger(string logFilePath, bool enableRolling = true)
        {
            _logFilePath = logFilePath;
            _enableRolling = enableRolling;
            
            try
            {
                if (_enableRolling)
                {
                    _writer = CreateWriter(GetRolledFilePath(1));
                }
                else
                {
                    _writer = CreateWriter(_logFilePath);
                }
            }
            catch (Exception)
            {
                throw;
            }
            _processingTask = Task.Run(ProcessLoop);
        }

        /// <summary>
        /// Inserts a zero-padded index before the extension; for example, logs/com.log with index 3
        /// gives logs/com.003.log.
        /// </summary>
        private string GetRolledFilePath(int index)
        {
            string filename = Path.GetFileNameWithoutExtension(_logFilePath);
            string ext = Path.GetExtension(_logFilePath);
            return Path.Combine(Path.GetDirectoryName(_logFilePath), $"{filename}.{index:D3}{ext}");
        }

        private StreamWriter CreateWriter(string path)
        {
            try
            {
                // FileShare.ReadWrite lets other readers open the file while it is being written,
                // and AutoFlush pushes each write to the file at once.
                var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                return new StreamWriter(stream, Encoding.UTF8)
                {
                    AutoFlush = true
                };
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// Single consumer of the queue. Any exception that escapes ends the loop silently, after
        /// which queued entries are no longer written.
        /// </summary>
        private async Task ProcessLoop()
        {
            try
            {
                DateTime? cancellationRequestedTime = null;

                while (true)
                {
                    if (_logQueue.TryDequeue(out var entry))
                    {
                        if (entry is EmptyLogEntry)
                        {
                            await FlushBufferAsync();
                        }
                        else if (entry is BinaryLogEntry bytesEntry)
                        {
                            if (bytesEntry.Direction == null)
                            {
                                // Non-data packet (control packet): flush buffer and write immediately
                                await FlushBufferAsync(true);
                                await WriteEntry(bytesEntry);
                            }
                            else
                            {
                                // Accumulate data packet

                                // Flush if direction changes
                                if (_firstEntry != null && _firstEntry.Direction != bytesEntry.Direction)
                                {
                                    await FlushBufferAsync(true);
                                }

                                // Check delay condition BEFORE adding new entry (if buffer already has data)
                                if (_buffer.Count > 0)
                                {
                                    // For example, chunks at 0, 1 and 2 ms merge, but one at 4 ms
                                    // (2 ms after the last, over 1.5) starts a new block. Chunks
                                    // arriving every 1 ms are cut when one lands more than 10 ms
                                    // after the block's first.
                                    bool exceedMin = (bytesEntry.ElapsedSinceStart - _lastEntry!.ElapsedSinceStart) > _minFlushDelay;
                                    bool exceedMax = (bytesEntry.ElapsedSinceStart - _firstEntry!.ElapsedSinceStart) > _maxFlushDelay;

                                    if (exceedMin || exceedMax)
                                    {
                                        await FlushBufferAsync();
                                    }
                                }

                                // The first chunk of a block fixes its timestamp, direction and
                                // dedup tags.
                                if (_buffer.Count == 0)
                                {
                                    _firstEntry = bytesEntry;
                                }

                                _lastEntry = bytesEntry;

                                _buffer.Add(bytesEntry);

                                // Do NOT flush immediately; wait for timeout check
                            }
                        }
                        else
                        {
                            // Other entries: flush buffer and log

                            await FlushBufferAsync(true);
                            await WriteEntry(entry);
                        }
                    }
                    else
                    {
                        // Handle cancellation with grace period
                        if (_cts.IsCancellationRequested)
                        {
                            // After cancellation the loop keeps running for at least 50 ms, and
                            // then until the queue is empty, so entries queued just before Dispose
                            // are still written.
                            if (cancellationRequestedTime == null)
                            {
                                cancellationRequestedTime = DateTime.UtcNow;
                            }

                            if ((DateTime.UtcNow - cancellationRequestedTime.Value) > TimeSpan.FromMilliseconds(50))
                            {
                                if (_logQueue.IsEmpty)
                                    break;
                            }
                        }

                        // A block is written once 10 ms pass with no new chunk, so the last packet
                        // before a pause doesn't wait for more traffic.
                        if (_buffer.Count > 0 && _lastEntry != null && ((_stopwatch.Elapsed - _lastEntry.ElapsedSinceStart) > _maxFlushDelay))
                        {
                            await FlushBufferAsync();
                        }
                        await Task.Delay(5);
                    }
                } 

                // Final flush on exit
                await FlushBufferAsync(true);
            }
            catch (Exception)
            {
            }
       }
       
       /// <summary>
       /// Checks the size limit before each write and records the written entry's timestamp, so the
       /// next header's delta is measured from it. The first entry shows +0.00ms.
       /// </summary>
       private async Task WriteEntry(ILogEntry entry)
       {
            try
            {
                if (_enableRolling)
                    CheckRoll();

                string? str = entry.GetString(_lastFlushedUtc);
                if (!string.IsNullOrEmpty(str))
                    _writer.Write(str);

                if (entry is LogEntryBase logb)
                {
                    _lastFlushedUtc = logb.TimestampUtc;
                }
            }
            catch (Exception)
            {
                // Suppress to keep logger alive.
            }
       }

        /// <summary>
        /// Rolls once the current file reaches 20 MB: the writer is closed, the index advances, and
        /// files more than five indexes back are deleted. For example, moving to .006 deletes .001
        /// and leaves .002 to .006.
        /// </summary>
        private void CheckRoll()
        {
            try
            {
                if (_writer.BaseStream is FileStream fs)
                {
                    // Flushing first makes the file length include everything already written.
                    _writer.Flush();
                        
                    if (fs.Length >= _maxFileSizeBytes)
                    {
                        _writer.Dispose();
                            
                        _currentFileIndex++;
                        if (_currentFileIndex > _maxLogFiles)
                        {
                            // Delete old logs
                            int fileToDelete = _currentFileIndex - _maxLogFiles;
                            for (int i = 1; i <= fileToDelete; i++)
                            {
                                string oldFile = GetRolledFilePath(i);
                                if (File.Exists(oldFile))
                                {
                                    try { File.Delete(oldFile); } catch(Exception) { }
                                }
                            }
                        }
                            
                        _writer = CreateWriter(GetRolledFilePath(_currentFileIndex));
                    }
                }
            }
            catch (Exception) { }
        }

       private readonly ConcurrentQueue<ILogEntry> _logQueue = new ConcurrentQueue<ILogEntry>();
       private readonly CancellationTokenSource _cts = new CancellationTokenSource();
       private StreamWriter _writer;
       private readonly string _logFilePath;
       private readonly bool _enableRolling;
       private readonly long _maxFileSizeBytes = 20 * 1024 * 1024; // 20 MB
       private readonly int _maxLogFiles = 5;
       private int _currentFileIndex = 1;

       /// <summary>
       /// TimestampUtc is the start time plus stopwatch elapsed, so a system clock change after
       /// construction doesn't shift or reorder timestamps.
       /// </summary>
       private abstract class LogEntryBase : ILogEntry
       {
            public abstract string? GetString(DateTime?_lastFlushedUtc);

            public TimeSpan ElapsedSinceStart { get; }
            public DateTime TimestampUtc { get; }

            public string? Direction { get; }

            public LogEntryBase(TimeSpan elapsed, DateTime referencedate, string? direction)
            {
                ElapsedSinceStart = elapsed;
                TimestampUtc = referencedate+elapsed;
                Direction = direction;
            }

            /// <summary>
            /// The header is local time to a ten-thousandth of a second plus the gap since the last
            /// written entry; for example, an entry 12.5 ms later gives [hh:mm:ss.ffff][+
            /// 12.50ms].
            /// </summary>
            protected string GetLineHeader(DateTime? _lastFlushedUtc)
            {
                DateTime time = TimestampUtc.ToLocalTime();

                double deltaMs = (TimestampUtc - (_lastFlushedUtc ?? TimestampUtc))
                                 .TotalMilliseconds;

                string deltaTxt = $"+{deltaMs,8:0.00}ms";

                return $"[{time:HH:mm:ss.ffff}][{deltaTxt}]";
            }
        }

        /// <summary>
        /// Chunks of the current block, all in one direction. _firstEntry and _lastEntry are its
        /// first and latest chunks and are null when the block is empty.
        /// </summary>
        private List<BinaryLogEntry> _buffer = new List<BinaryLogEntry>();
        
        private BinaryLogEntry ? _firstEntry;
        private BinaryLogEntry ? _lastEntry;
        private DateTime?  _lastFlushedUtc;
        /// <summary>
        /// The kind, limit, time and direction of the last written block, and how many blocks of
        /// that kind have been dropped since.
        /// </summary>
        private string _lastDedupKind;
        private int _lastDedupMax;
        private int _skippedCount;
        private TimeSpan _skippedStartTime;
        private string _skippedDirection;
        private readonly TimeSpan _minFlushDelay = TimeSpan.FromMilliseconds(1.5); // Wait if data comes in bursts
        private readonly TimeSpan _maxFlushDelay = TimeSpan.FromMilliseconds(10);   // Don't break up a packet.
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private readonly DateTime _starttime = DateTime.UtcNow;

        /// <summary>
        /// Merges the buffered chunks into one entry stamped with the first chunk's time, direction
        /// and dedup tags (later chunks' tags are dropped), then passes it through deduplication. A
        /// forced flush first writes any pending skip summary.
        /// </summary>
        private async Task FlushBufferAsync(bool forceFullWrite = false)
        {
            try
            {
                if (forceFullWrite)
                {
                    await FlushSkip();
                }
                if (_buffer.Count == 0)
                    return;

                var combinedBytes = _buffer.SelectMany(i => i.Bytes).ToArray();

                var entry = new BinaryLogEntry(_firstEntry!.ElapsedSinceStart, _starttime, _firstEntry.Direction, combinedBytes){ DeduplicationKind = _firstEntry.DeduplicationKind, DeduplicationCount = _firstEntry.DeduplicationCount };

                await WriteDeduplicatedEntry(entry);
                _buffer.Clear();
                _firstEntry = null;
                _lastEntry = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Drops the block when it has the same non-empty kind as the last written block, a
        /// positive limit, and fewer than that block's limit dropped so far. For example, with kind
        /// poll and limit 3, one block is written and the next three are dropped. The fifth then
        /// writes the summary 3 message(s) skipped, is written itself, and the cycle repeats. A
        /// block of any other kind also writes the summary first.
        /// </summary>
        private async Task WriteDeduplicatedEntry(BinaryLogEntry entry)
        {
            string kind = entry.DeduplicationKind;
            int max = entry.DeduplicationCount;
            if (!String.IsNullOrEmpty(kind) && max > 0 && kind == _lastDedupKind && _skippedCount < _lastDedupMax)
            {
                _skippedCount++;
                return;
            }

            await FlushSkip();
            await WriteEntry(entry);

            _lastDedupKind = kind;
            _lastDedupMax = max;
            // The summary line will carry the time and direction of this written block, not of the
            // first dropped one.
            _skippedStartTime = entry.ElapsedSinceStart;
            _skippedDirection = entry.Direction!;
        }

        /// <summary>
        /// Writes the skip summary as a text entry and clears the kind, so a following block of the
        /// same kind is written rather than dropped.
        /// </summary>
        private async Task FlushSkip()
        {
            if (_skippedCount > 0)
            {
                string msg =
                    $"// {_skippedCount} message(s) skipped due to deduplication ({_lastDedupKind})";

                var skipEntry = new TextLogEntryBase(
                        _skippedStartTime,
                        _starttime,
                        _skippedDirection,
                        msg
                );
                await WriteEntry(skipEntry);

                _skippedCount = 0;
                _lastDedupKind = null;
                _lastDedupMax = 0;

            }
        }
        
        /// <summary>
        /// New log calls are ignored from here on. The call blocks until the loop finishes its 50
        /// ms grace and drains the queue, then closes the file; exceptions are swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _isDisposed = true;
                _cts.Cancel();
                _processingTask.Wait();
                _writer.Dispose();
            }
            catch (Exception)
            {
            }
        }
        
        private readonly Task _processingTask;
    }
}
