/*
 * Reads a text log file by line index without loading the file into memory, and follows it as it
 * grows. LogFileModel keeps the byte offset where each line starts: it fills this list with one
 * scan, then polls every 100 ms for appended bytes and raises LinesChanged and LinesDiscarded.
 * RollingLogFileModel chains one LogFileModel per file in a rolled set, maps a global line index
 * across them, and polls every second for files added or deleted. LogFileModelFactory picks
 * between the two by looking for numbered siblings of the base path. Each LogFileModel guards its
 * offsets with a lock on _stream; the rolling model guards its list with a lock on _models.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace System.IO.Ports
{
    public static class LogFileModelFactory
    {
        /// <summary>
        /// Example: for the base path CommLog_a.log the pattern is CommLog_a.*.log. A sibling
        /// counts only if its name is the base name, a dot, three characters that parse as an
        /// integer, then the extension, as in CommLog_a.001.log; CommLog_a.1.log and
        /// CommLog_a.0001.log do not count. A single such sibling is enough to select the rolling
        /// model.
        /// </summary>
        public static ILogFileModel Create(string baseFilePath, int maxOffsetCount = 1_000_000)
        {
            var directory = Path.GetDirectoryName(baseFilePath);
            var baseName = Path.GetFileNameWithoutExtension(baseFilePath);
            var extension = Path.GetExtension(baseFilePath);

            var pattern = $"{baseName}.*{extension}";
            var matchingFiles = Directory.EnumerateFiles(directory, pattern)
                .Where(f =>
                    f != baseFilePath &&
                    Path.GetFileName(f).Length == baseName.Length + 4 + extension.Length && // only .011 like suffixes
                    int.TryParse(Path.GetFileName(f).Substring(baseName.Length + 1, 3), out _));

            return matchingFiles.Any()
                ? new RollingLogFileModel(baseFilePath, maxOffsetCount)
                : new LogFileModel(baseFilePath, maxOffsetCount);
        }
    }

    /// <summary>
    /// Presents a set of rolled files as one sequence of lines, in file-name order.
    /// </summary>
    public class RollingLogFileModel : ILogFileModel
    {
        public event Action LinesChanged;
        public event Action<int> LinesDiscarded;

        /// <summary>
        /// Kept in case-insensitive file-path order; ReadLine and LineCount concatenate the
        /// children in this order.
        /// </summary>
        private readonly List<LogFileModel> _models = new();
        private readonly CancellationTokenSource _cts = new();
        private readonly Task _watcherTask;
        private readonly string _baseFilePath;
        private readonly int _maxOffsetCount;

        public RollingLogFileModel(string baseFilePath, int maxOffsetCount = 1_000_000)
        {
            _baseFilePath = baseFilePath;
            _maxOffsetCount = maxOffsetCount;
            LoadInitialFiles();
            // Started after the initial load, so the watcher's first snapshot of line counts
            // includes those files.
            _watcherTask = Task.Run(WatchLoop);
        }

        private void LoadInitialFiles()
        {
            foreach (var file in EnumerateLogFiles())
            {
                if (!_models.Any(m => m.FilePath == file))
                {
                    var model = new LogFileModel(file, _maxOffsetCount);
                    model.LinesChanged += OnLinesChanged;
                    _models.Add(model);
                }
            }
        }

        private IEnumerable<string> EnumerateLogFiles()
        {
            var directory = Path.GetDirectoryName(_baseFilePath);
            var baseName = Path.GetFileNameWithoutExtension(_baseFilePath);
            var extension = Path.GetExtension(_baseFilePath);

            // Both the base name and the extension come from the base path. OrdinalIgnoreCase
            // sorting puts .001 before .002, and three-digit suffixes keep text order equal to
            // numeric order.
            var pattern = $"{baseName}.*{extension}";
            return Directory.EnumerateFiles(directory, pattern)
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
        }

        private void OnLinesChanged() => LinesChanged?.Invoke();

        public int LineCount { get { lock (_models) return _models.Sum(m => m.LineCount); } }

        public string ReadLine(int index)
        {
            int cumulative = 0;
            lock (_models)
            {
                foreach (var model in _models)
                {
                    int count = model.LineCount;
                    if (index < cumulative + count)
                    {
                        return model.ReadLine(index - cumulative);
                    }
                    cumulative += count;
                }
            }
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        private async Task WatchLoop()
        {
            // Line counts from the previous pass. The count reported for a deleted file comes from
            // this snapshot, taken up to a second earlier.
            var previousFiles = _models.ToDictionary(m => m.FilePath, m => m.LineCount);

            while (!_cts.Token.IsCancellationRequested)
            {
                try
                {
                    var existingCurrent = new HashSet<string>(_models.Select(m => m.FilePath));
                    foreach (var file in EnumerateLogFiles().ToList())
                    {
                        if (!existingCurrent.Contains(file))
                        {
                            var model = new LogFileModel(file, _maxOffsetCount);
                            model.LinesChanged += OnLinesChanged;
                            // Inserted at its place in file-name order, as the initial files are.
                            lock (_models)
                                _models.Insert(_models.Count(m => StringComparer.OrdinalIgnoreCase.Compare(m.FilePath, file) < 0), model);
                            // A new file raises LinesChanged from here, because the new model's
                            // own watcher reports only growth that happens after the model was
                            // built.
                            LinesChanged?.Invoke();
                        }
                    }

                    int linesRemoved = 0;
                    var removed = new List<LogFileModel>();

                    // The readers take the same lock; the removed models are disposed after it, as
                    // their last change may still be reaching a reader.
                    lock (_models)
                        _models.RemoveAll(m =>
                        {
                            // A model is dropped once its file no longer exists on disk. Its lines
                            // leave the combined index, so every index after it shifts down by
                            // that file's count.
                            if (!File.Exists(m.FilePath))
                            {
                                if (previousFiles.TryGetValue(m.FilePath, out int lines))
                                    linesRemoved += lines;
                                removed.Add(m);
                                return true;
                            }
                            return false;
                        });
                    removed.ForEach(m => m.Dispose());

                    if (linesRemoved > 0)
                        LinesDiscarded?.Invoke(linesRemoved);

                    previousFiles = _models.ToDictionary(m => m.FilePath, m => m.LineCount);
                }
                catch (Exception) { }

                // The delay is not tied to _cts, so Dispose can wait up to about a second for it
                // to end.
                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Stops the watcher before disposing the children, so it cannot add or remove models in
        /// the meantime. Each child's Dispose waits for that child's own watcher.
        /// </summary>
        public void Dispose()
        {
            _cts.Cancel();
            _watcherTask.Wait();
            foreach (var model in _models)
                model.Dispose();
        }
    }

    /// <summary>
    /// Holds the line index for one file. _lineOffsets[0] is the start of the first line held, each
    /// later entry is the byte after a '\n', and LineCount equals the list size, so a file ending
    /// in a newline has a final empty line. Example: "ab\ncd\n" (6 bytes) gives offsets 0, 3 and 6,
    /// and three lines: "ab", "cd" and "".
    /// </summary>
    public class LogFileModel : IDisposable, ILogFileModel
    {
        public event Action<int> LinesDiscarded;

        private readonly List<long> _lineOffsets = new();
        private readonly Encoding _encoding = Encoding.UTF8;
        private readonly CancellationTokenSource _cts = new();

        private readonly string _filePath;
        private readonly FileStream _stream;
        private readonly Task _watcherTask;
        private long _lastLength;

        private readonly int _maxOffsetCount;

        public string FilePath => _filePath;
        public event Action LinesChanged;

        public LogFileModel(string filePath, int maxOffsetCount = 1_000_000)
        {
            // Reserves capacity for the full limit up front; at the default of 1,000,000 that is 8
            // MB of longs per model.
            _lineOffsets = new List<long>(maxOffsetCount);
            _filePath = filePath;
            _maxOffsetCount = maxOffsetCount;
            // Opened with shared access, so the writer can keep appending and the file can be
            // deleted while it is open. The rolling model detects a deletion with File.Exists.
            _stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            BuildInitialLineMap();
            _watcherTask = Task.Run(WatchLoop);
        }

        public int LineCount => _lineOffsets.Count;

        /// <summary>
        /// A line's end is the next line's start, or the stream length for the last line. The bytes
        /// read include the line terminator, which is cut at the first '\r' or '\n' after UTF-8
        /// decoding; for example, the bytes "ab\r\n" give "ab".
        /// </summary>
        public string ReadLine(int index)
        {
            byte[] bytes;
            // The watcher appends and trims the offsets under the same lock.
            lock (_stream)
            {
                if (index < 0 || index >= _lineOffsets.Count)
                    throw new ArgumentOutOfRangeException(nameof(index));

                long start = _lineOffsets[index];
                long end = index + 1 < _lineOffsets.Count ? _lineOffsets[index + 1] : _stream.Length;
                int length = (int)(end - start);
                if (length <= 0) return string.Empty;

                bytes = new byte[length];
                _stream.Seek(start, SeekOrigin.Begin);
                _stream.Read(bytes, 0, length);
            }
            var str = _encoding.GetString(bytes);

            var c = str.IndexOfAny(new[] { '\r', '\n' });
            if (c < 0)
                return str;

            return str.Substring(0, c);
        }

        /// <summary>
        /// Scans the whole file in 8 KB chunks from the stream's current position, which is 0 right
        /// after opening. Nothing is trimmed to _maxOffsetCount here; the limit is applied on the
        /// next append.
        /// </summary>
        private void BuildInitialLineMap()
        {
            _lineOffsets.Clear();
            _lineOffsets.Add(0);

            _lastLength = _stream.Length;

            byte[] buffer = new byte[8192];
            long pos = 0;
            int read;

            while ((read = _stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < read; i++)
                {
                    if (buffer[i] == '\n')
                    {
                        // Computes the absolute offset of the byte after the newline: Position is
                        // at the end of the chunk, so Position - read is the chunk's start.
                        // Example: in a second 8192-byte chunk (Position 16384), a '\n' at i = 10
                        // gives 16384 - 8192 + 10 + 1 = 8203.
                        pos = _stream.Position - read + i + 1;
                        _lineOffsets.Add(pos);
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only when the file has grown past _lastLength; a file that shrinks, or is
        /// rewritten at the same length, is not rescanned.
        /// </summary>
        private async Task WatchLoop()
        {
            while (!_cts.Token.IsCancellationRequested)
            {
                await Task.Delay(100);

                bool changed = false;
                int discarded = 0;
                lock (_stream)
                {
                    if (_stream.Length > _lastLength)
                    {
                        changed = AppendNewLines(out discarded);
                        _lastLength = _stream.Length;
                    }
                }

                // Both events are raised after the lock is released, so handlers can call ReadLine
                // without running inside the watcher's critical section. LinesDiscarded comes
                // first, so callers can shift the indexes they hold before they re-read.
                if (discarded > 0)
                    LinesDiscarded?.Invoke(discarded);
                if (changed)
                    LinesChanged?.Invoke();
            }
        }

        /// <summary>
        /// Runs under the _stream lock and scans only the bytes from _lastLength on, using the same
        /// offset arithmetic as BuildInitialLineMap.
        /// </summary>
        private bool AppendNewLines(out int discarded)
        {
            bool changed = false;
            discarded = 0;

            _stream.Seek(_lastLength, SeekOrigin.Begin);
            byte[] buffer = new byte[8192];

            long pos = _lastLength;
            int read;

            while ((read = _stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < read; i++)
                {
                    if (buffer[i] == '\n')
                    {
                        pos = _stream.Position - read + i + 1;
                        _lineOffsets.Add(pos);
                        changed = true;
                    }
                }
            }

            // Trim oldest offsets if over the limit
            if (_lineOffsets.Count > _maxOffsetCount)
            {
                int excess = _lineOffsets.Count - _maxOffsetCount;

                // Dropping the oldest offsets shifts every index down by the excess; the watcher
                // raises LinesDiscarded with it so callers can move the line numbers they hold.
                _lineOffsets.RemoveRange(0, excess);
                discarded = excess;
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// The order matters: the watcher is cancelled and waited for, which can take up to its 100
        /// ms delay, before the stream it reads is disposed.
        /// </summary>
        public void Dispose()
        {
            _cts.Cancel();
            _watcherTask.Wait();
            _stream.Dispose();
        }
    }
}
