/*
 * Downloads an update package on a background thread into an Update folder under the application
 * base directory. The downloaded file is classified by its leading bytes: a ZIP archive is
 * extracted into a stage folder, a PE executable is renamed to .exe, and anything else is kept
 * under its suggested name. StartAsync resets state and launches the worker. WorkerRun chains the
 * download, the optional extraction and the final ready notification, and clears the cancellation
 * source in its finally block so a new run can start. Status and progress are posted to the
 * synchronization context captured at construction. ApplyNow launches the resolved installer only
 * after the status reaches ReadyToInstall.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace SimHubWPF.Controls
{
    public sealed class UpdateService : INotifyPropertyChanged
    {
        /// <summary>
        /// Single shared instance; the private constructor prevents others from being created.
        /// </summary>
        public static UpdateService Instance { get; } = new UpdateService();

        private UpdateService()
        {
        }

        public event EventHandler<string> UpdateReady;
        public event EventHandler<Exception> UpdateFailed;

        /// <summary>
        /// Captured when the singleton is created; without a current context, the base
        /// SynchronizationContext posts callbacks to the thread pool.
        /// </summary>
        private readonly SynchronizationContext _ui = SynchronizationContext.Current
                                                      ?? new SynchronizationContext();

        private Thread _worker;
        /// <summary>
        /// A non-null value marks a run in progress, and StartAsync ignores calls while it is set;
        /// WorkerRun disposes it and sets it to null in its finally block.
        /// </summary>
        private CancellationTokenSource _cts;

        private readonly object _stateGate = new object();
        private readonly object _progressGate = new object();
        /// <summary>
        /// Stopwatch time in milliseconds before which small progress changes are suppressed.
        /// </summary>
        private long _nextProgressTickMs;
        /// <summary>
        /// Starts at -1 so the first throttled report of a run always gets through.
        /// </summary>
        private double _lastReportedPct = -1;

        /// <summary>
        /// Temporary download name inside UpdateRoot; its tmp_ prefix matches the pattern
        /// CleanUpdateRootSafe deletes.
        /// </summary>
        private const string Path2 = "tmp_update.dat";

        private UpdateStatus _status;
        private double _progress;
        private string _readyPath;
        private Exception _lastError;
        private bool _installnow;
        private bool _relaunch;
        private string _lastUrl;

        // ---------------- Public State (Bindeable) ----------------
        public UpdateStatus Status
        {
            get => _status;
            // Besides Status itself, change notifications are raised for the four derived flags,
            // since they are computed from Status and have no setters.
            private set
            {
                if (_status == value) return;
                _status = value;
                OnPropertyChanged(nameof(IsRunning));
                OnPropertyChanged(nameof(IsCancellable));
                OnPropertyChanged(nameof(IsRestartAvailable));
                OnPropertyChanged(nameof(IsReadyToInstall));
                OnPropertyChanged();
            }
        }

        public double Progress
        {
            get => _progress;
            private set
            {
                if (_progress == value) return;
                _progress = value;
                OnPropertyChanged();
            }
        }

        public string ReadyPath
        {
            get => _readyPath;
            private set
            {
                // Ordinal comparison, so paths that differ only in case still raise a change.
                if (string.Equals(_readyPath, value, StringComparison.Ordinal)) return;
                _readyPath = value;
                OnPropertyChanged();
            }
        }

        public Exception LastError
        {
            get => _lastError;
            private set
            {
                // Uses object.Equals, which for exceptions compares references unless the
                // exception type overrides Equals.
                if (Equals(_lastError, value)) return;
                _lastError = value;
                OnPropertyChanged(nameof(LastErrorMessage));
                OnPropertyChanged();
            }
        }
        public string LastErrorMessage => LastError?.Message;

        public bool InstallNow
        {
            get => _installnow;
            set
            {
                if (_installnow == value) return;
                _installnow = value;
                OnPropertyChanged();
            }
        }

        public bool IsRunning
        {
            get
            {
                // IsRunning and IsCancellable test the same two states: downloading or
                // decompressing.
                lock (_stateGate)
                {
                    return Status == UpdateStatus.Downloading ||
                           Status == UpdateStatus.Decompressing;
                }
            }
        }

        public bool IsCancellable
        {
            get
            {
                lock (_stateGate)
                {
                    return Status == UpdateStatus.Downloading ||
                           Status == UpdateStatus.Decompressing;
                }
            }
        }

        public bool IsRestartAvailable
        {
            get
            {
                lock (_stateGate)
                {
                    return Status == UpdateStatus.Failed;
                }
            }
        }

        public bool IsReadyToInstall => Status == UpdateStatus.ReadyToInstall;

        /// <summary>
        /// Recomputed on each access from the application base directory.
        /// </summary>
        public string UpdateRoot => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update");

        public bool Relaunch
        {
            get { return _relaunch; }
            internal set
            {
                if (_relaunch == value) return;
                _relaunch = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns an already completed task; the work runs on a dedicated thread, so awaiting this
        /// task does not wait for the download.
        /// </summary>
        public Task StartAsync(string url)
        {
            lock (_stateGate)
            {
                // A second call during a run leaves the current run untouched.
                if (_cts != null) return Task.CompletedTask;
                _cts = new CancellationTokenSource();
                _lastUrl = url;
                LastError = null;
                Progress = 0;
                Status = UpdateStatus.NotStarted;
                ReadyPath = null;
            }

            Directory.CreateDirectory(UpdateRoot);
            // Removes leftover temporary files and the stage folder from earlier runs before the
            // new download starts.
            CleanUpdateRootSafe(UpdateRoot);

            // A background thread so it does not keep the process alive, run at below-normal
            // priority.
            _worker = new Thread(() => WorkerRun(url, _cts.Token))
            {
                IsBackground = true,
                Name = "UpdateWorker",
                Priority = ThreadPriority.BelowNormal
            };
            _worker.Start();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Signals the token, which the worker checks after each buffer it reads or writes; Status
        /// is reset right away, before the worker stops.
        /// </summary>
        public void Cancel()
        {
            lock (_stateGate)
            {
                _cts?.Cancel();
                Status = UpdateStatus.NotStarted;
            }
        }

        /// <summary>
        /// Starts again with the URL of the last run; does nothing if no run has been started.
        /// </summary>
        public Task RestartAsync()
        {
            if (!string.IsNullOrEmpty(_lastUrl))
                return StartAsync(_lastUrl);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns false when not ready or when no executable can be found; otherwise starts the
        /// installer, by default with /SILENT and elevation.
        /// </summary>
        public bool ApplyNow(string args = "/SILENT", bool elevate = true)
        {
            if (Status != UpdateStatus.ReadyToInstall || string.IsNullOrEmpty(ReadyPath))
                return false;

            var target = ResolveInstallerExecutable(ReadyPath);
            if (target == null)
                return false;

            return StartInstaller(target.Value.Path, workingDir: target.Value.WorkingDirectory, args: args, elevate: elevate);
        }

        private void WorkerRun(string url, CancellationToken ct)
        {
            try
            {
                SetStatus(UpdateStatus.Downloading);

                var result = DownloadSync(
                    url: url,
                    updateRoot: UpdateRoot,
                    report: ReportProgress,
                    ct: ct
                );

                // The type is chosen by file content, not by name: the ZIP check runs first, then
                // the MZ check.
                if (IsZipFile(result.TempPath))
                {
                    SetStatus(UpdateStatus.Decompressing);
                    ReportProgress(0);

                    var dest = Path.Combine(UpdateRoot, "stage");
                    if (Directory.Exists(dest))
                        Directory.Delete(dest, recursive: true);
                    Directory.CreateDirectory(dest);

                    // DeleteOnClose removes the temporary archive once extraction finishes and the
                    // stream closes.
                    using (var fs = new FileStream(result.TempPath, FileMode.Open, FileAccess.Read, FileShare.Read,
                                                   bufferSize: 1 << 20, options: FileOptions.DeleteOnClose | FileOptions.SequentialScan))
                    using (var archive = new ZipArchive(fs, ZipArchiveMode.Read, leaveOpen: false))
                    {
                        ExtractZipSync(archive, dest, report: ReportProgress, ct);
                    }

                    // Taking two entries is enough to tell whether exactly one .exe exists; if so
                    // it becomes ReadyPath, otherwise the stage folder does and
                    // ResolveInstallerExecutable picks an executable later.
                    var exes = Directory.EnumerateFiles(dest, "*.exe", SearchOption.AllDirectories).Take(2).ToArray();
                    ReadyPath = (exes.Length == 1) ? exes[0] : dest;
                }
                else if (IsPeExe(result.TempPath))
                {
                    var outName = result.SuggestedFileName;
                    // For example, a suggested name of setup.bin becomes setup.exe.
                    if (!outName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                        outName = Path.ChangeExtension(outName, ".exe");

                    var finalExe = Path.Combine(UpdateRoot, outName);
                    TryDeleteFile(finalExe);
                    File.Move(result.TempPath, finalExe);
                    ReadyPath = finalExe;
                }
                else
                {
                    var outName = result.SuggestedFileName;
                    var finalPath = Path.Combine(UpdateRoot, outName);

                    // The paths match only when the suggested name equals the temporary file name,
                    // in which case the file is already in place.
                    if (!finalPath.Equals(result.TempPath, StringComparison.OrdinalIgnoreCase))
                    {
                        TryDeleteFile(finalPath);
                        File.Move(result.TempPath, finalPath);
                    }
                    ReadyPath = finalPath;
                }

                ReportProgress(100);
                var ready = ReadyPath;
                // ready is copied into a local so the posted callback uses this value; the status
                // and the event both change on the captured context.
                _ui.Post(_ => { Status = UpdateStatus.ReadyToInstall; UpdateReady?.Invoke(this, ready); }, null);
            }
            catch (OperationCanceledException)
            {
                // Cancellation resets status and progress, clears the error and removes the
                // partial download.
                SetStatus(UpdateStatus.NotStarted);
                ReportProgress(0);
                LastError = null;
                TryDeleteFile(Path.Combine(UpdateRoot, Path2));
            }
            catch (Exception ex)
            {
                SetStatus(UpdateStatus.Failed);
                LastError = ex;
                // Unlike UpdateReady, this event is raised directly on the worker thread.
                UpdateFailed?.Invoke(this, ex);
                TryDeleteFile(Path.Combine(UpdateRoot, Path2));
            }
            finally
            {
                // Clearing the source lets a later StartAsync run, and resetting the throttle lets
                // the next run report its first value at once.
                lock (_stateGate) { _cts?.Dispose(); _cts = null; }
                lock (_progressGate) { _lastReportedPct = -1; _nextProgressTickMs = 0; }
            }
        }

        private struct DownloadResult
        {
            public string TempPath;
            public string SuggestedFileName;
            public long ContentLength;
        }

        /// <summary>
        /// Streams the response into the temporary file in 1 MiB chunks and reports a percentage
        /// only when Content-Length is positive. For example, 10 MB received of 50 MB gives 20.
        /// Without a length, only the final 100 is reported.
        /// </summary>
        private DownloadResult DownloadSync(string url, string updateRoot, Action<double> report, CancellationToken ct)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            // With automatic decompression, more bytes may arrive than Content-Length states;
            // ClampPercent then keeps the value at 100.
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.AllowReadStreamBuffering = false;

            using (var resp = (HttpWebResponse)req.GetResponse())
            using (var stream = resp.GetResponseStream())
            {
                var fileName = GetSafeFileNameFromContent(url, resp);
                var tempPath = Path.Combine(updateRoot, Path2);
                using (var outFs = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None,
                                                  bufferSize: 1 << 20, options: FileOptions.SequentialScan))
                {
                    // Sets the Temporary and NotContentIndexed attributes; failures are ignored.
                    MarkAsTempHidden(tempPath);

                    var buf = new byte[1 << 20];
                    long total = resp.ContentLength;
                    long downloaded = 0;
                    var sw = Stopwatch.StartNew();

                    int n;
                    while ((n = stream.Read(buf, 0, buf.Length)) > 0)
                    {
                        ct.ThrowIfCancellationRequested();
                        outFs.Write(buf, 0, n);
                        downloaded += n;

                        if (total > 0)
                        {
                            var pct = ClampPercent(downloaded * 100.0 / total);
                            ThrottledReport(report, pct, sw.ElapsedMilliseconds);
                        }
                    }
                    report(100);
                }

                return new DownloadResult
                {
                    TempPath = tempPath,
                    SuggestedFileName = fileName,
                    ContentLength = resp.ContentLength
                };
            }
        }

        /// <summary>
        /// Progress is based on the uncompressed bytes of file entries, or on the file count when
        /// that total is zero. For example, with three files totalling 300 bytes, the first 100
        /// bytes plus 50 of the second give 50. By count, one file of four gives 25.
        /// </summary>
        private void ExtractZipSync(ZipArchive zip, string destDir, Action<double> report, CancellationToken ct)
        {
            long totalBytes = zip.Entries.Where(e => !string.IsNullOrEmpty(e.Name)).Sum(e => Math.Max(0, e.Length));
            bool useBytes = totalBytes > 0;
            int totalFiles = zip.Entries.Count(e => !string.IsNullOrEmpty(e.Name));
            long done = 0;
            int i = 0;

            var buf = new byte[1 << 20];
            var sw = Stopwatch.StartNew();

            foreach (var entry in zip.Entries)
            {
                ct.ThrowIfCancellationRequested();
                // Entries with an empty Name are directory entries and only create their folder.
                if (string.IsNullOrEmpty(entry.Name))
                {
                    Directory.CreateDirectory(GetEntryPath(destDir, entry.FullName));
                    continue;
                }

                var outPath = GetEntryPath(destDir, entry.FullName);
                Directory.CreateDirectory(Path.GetDirectoryName(outPath) ?? destDir);

                using (var inStream = entry.Open())
                using (var outFs = new FileStream(outPath, FileMode.Create, FileAccess.Write, FileShare.None,
                                                  bufferSize: 1 << 20, options: FileOptions.SequentialScan))
                {
                    int n;
                    long fileBytes = 0;
                    while ((n = inStream.Read(buf, 0, buf.Length)) > 0)
                    {
                        ct.ThrowIfCancellationRequested();
                        outFs.Write(buf, 0, n);
                        fileBytes += n;

                        if (useBytes)
                        {
                            var pct = ClampPercent(((done + fileBytes) * 100.0) / totalBytes);
                            ThrottledReport(report, pct, sw.ElapsedMilliseconds);
                        }
                    }
                    done += fileBytes;
                }

                i++;
                if (!useBytes)
                {
                    var pct = ClampPercent(i * 100.0 / Math.Max(1, totalFiles));
                    ThrottledReport(report, pct, sw.ElapsedMilliseconds);
                }
            }
            report(100);
        }

        /// <summary>
        /// Resolves the entry to a full path and throws when it would land outside destDir, for
        /// example for ../x, which fails the worker run. The trailing separator keeps a sibling
        /// such as stage2 from passing the prefix test for stage.
        /// </summary>
        private static string GetEntryPath(string destDir, string entryName)
        {
            var root = Path.GetFullPath(destDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                root += Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(Path.Combine(root, entryName));
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Zip entry is outside of the target directory: " + entryName);
            return full;
        }

        private struct InstallTarget
        {
            public string Path;
            public string WorkingDirectory;
        }

        /// <summary>
        /// A file path is returned as is. For a folder, the first top-level .exe is used, else the
        /// first found at any depth, in filesystem enumeration order. Returns null when there is
        /// none.
        /// </summary>
        private InstallTarget? ResolveInstallerExecutable(string readyPath)
        {
            if (File.Exists(readyPath))
            {
                return new InstallTarget
                {
                    Path = readyPath,
                    WorkingDirectory = Path.GetDirectoryName(readyPath)
                };
            }

            if (Directory.Exists(readyPath))
            {
                var exeAtRoot = Directory.EnumerateFiles(readyPath, "*.exe", SearchOption.TopDirectoryOnly).FirstOrDefault()
                            ?? Directory.EnumerateFiles(readyPath, "*.exe", SearchOption.AllDirectories).FirstOrDefault();

                if (exeAtRoot != null)
                {
                    return new InstallTarget
                    {
                        Path = exeAtRoot,
                        WorkingDirectory = Path.GetDirectoryName(exeAtRoot)
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// UseShellExecute is required for the runas verb to request elevation; any exception,
        /// including a declined elevation prompt, yields false.
        /// </summary>
        private bool StartInstaller(string filePath, string workingDir, string args, bool elevate)
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = filePath,
                    Arguments = args ?? string.Empty,
                    WorkingDirectory = workingDir ?? Path.GetDirectoryName(filePath),
                    UseShellExecute = true
                };
                if (elevate) psi.Verb = "runas";
                Process.Start(psi);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Each deletion is tried separately, so one locked file does not stop the rest from being
        /// removed or block a new run.
        /// </summary>
        private static void CleanUpdateRootSafe(string updateRoot)
        {
            if (!Directory.Exists(updateRoot)) return;
            try
            {
                foreach (var f in Directory.GetFiles(updateRoot, "tmp_*", SearchOption.TopDirectoryOnly))
                    try { File.Delete(f); } catch { }
                var stageDir = Path.Combine(updateRoot, "stage");
                if (Directory.Exists(stageDir))
                    try { Directory.Delete(stageDir, recursive: true); } catch { }
            }
            catch { }
        }

        private static void TryDeleteFile(string path)
        {
            try { if (File.Exists(path)) File.Delete(path); } catch { }
        }

        /// <summary>
        /// Takes the text after filename= in Content-Disposition, trimming spaces and quotes, so
        /// attachment; filename="Setup.exe" gives Setup.exe. Otherwise it uses the last URL path
        /// segment, or update.bin when that is empty. In both cases, invalid file name characters
        /// become underscores.
        /// </summary>
        private static string GetSafeFileNameFromContent(string url, HttpWebResponse resp)
        {
            var cd = resp.Headers["Content-Disposition"];
            if (!string.IsNullOrEmpty(cd))
            {
                var idx = cd.IndexOf("filename=", StringComparison.OrdinalIgnoreCase);
                if (idx >= 0)
                {
                    var fn = cd.Substring(idx + "filename=".Length).Trim(' ', '"', '\'');
                    if (!string.IsNullOrWhiteSpace(fn))
                    {
                        foreach (var c in Path.GetInvalidFileNameChars())
                            fn = fn.Replace(c, '_');
                        return fn;
                    }
                }
            }
            var fileName = Path.GetFileName(new Uri(url).AbsolutePath);
            if (string.IsNullOrWhiteSpace(fileName)) fileName = "update.bin";
            foreach (var c in Path.GetInvalidFileNameChars())
                fileName = fileName.Replace(c, '_');
            return fileName;
        }

        /// <summary>
        /// Checks for the standard ZIP local-file-header signature in the first four bytes; a short
        /// or unreadable file counts as not ZIP.
        /// </summary>
        private static bool IsZipFile(string path)
        {
            try
            {
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4, FileOptions.SequentialScan))
                {
                    var b = new byte[4];
                    if (fs.Read(b, 0, 4) != 4) return false;
                    return b[0] == 0x50 && b[1] == 0x4B && b[2] == 0x03 && b[3] == 0x04;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Checks for the MZ header that begins Windows executables.
        /// </summary>
        private static bool IsPeExe(string path)
        {
            try
            {
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4, FileOptions.SequentialScan))
                {
                    var b = new byte[2];
                    if (fs.Read(b, 0, 2) != 2) return false;
                    return b[0] == (byte)'M' && b[1] == (byte)'Z';
                }
            }
            catch { return false; }
        }

        private static void MarkAsTempHidden(string path)
        {
            try
            {
                File.SetAttributes(path, FileAttributes.Temporary | FileAttributes.NotContentIndexed);
            }
            catch { }
        }

        /// <summary>
        /// A report is skipped only when less than 100 ms have passed and the change is under 0.1.
        /// For example, after 12.0 at 500 ms, 12.05 at 550 ms is dropped but 12.2 at 550 ms goes
        /// through.
        /// </summary>
        private void ThrottledReport(Action<double> report, double pct, long elapsedMs)
        {
            lock (_progressGate)
            {
                if (elapsedMs < _nextProgressTickMs && Math.Abs(pct - _lastReportedPct) < 0.1)
                    return;
                _nextProgressTickMs = elapsedMs + 100;
                _lastReportedPct = pct;
            }
            report(pct);
        }

        private void ReportProgress(double pct)
        {
            // Rounds to one decimal place, so 33.333 becomes 33.3, before posting to the captured
            // context.
            pct = ClampPercent(Math.Round(pct * 10.0) / 10.0);
            _ui.Post(_ => Progress = pct, null);
        }

        private void SetStatus(UpdateStatus st)
        {
            // Posted rather than set directly, so Status changes on the captured context some time
            // after this returns.
            _ui.Post(_ => Status = st, null);
        }

        private static double ClampPercent(double v) => v < 0 ? 0 : (v > 100 ? 100 : v);

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string prop = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
    }
}
