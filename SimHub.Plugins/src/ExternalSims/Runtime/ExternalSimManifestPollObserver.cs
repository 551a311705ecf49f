/*
 * Watches two folders under local application data and keeps an in-memory set of external sim
 * manifests in step with them. Start launches a background thread that calls RefreshOnce every
 * PollInterval, or sooner when TriggerRefreshSoon signals it; the constructor also runs one scan
 * synchronously. Each scan re-reads the *.simlink registration files, whose name is a sim GUID and
 * whose first line points to a definition file, and the *.simdef drop-in definitions. Each file is
 * tracked by a stateful LinkReference or DefinitionReference that reloads on change and unloads
 * after repeated failures. All index state is guarded by _gate, and ManifestsChanged is raised
 * after the lock is released, with link targets taking precedence over drop-in definitions for the
 * same UniqueId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SimHub.Plugins.ExternalSims.Runtime
{
    internal class DefinitionHelpers
    {
        /// <summary>
        /// Returns the file's last write time in UTC ticks, or 0 when the call throws; callers
        /// compare this with the previous value to decide whether to reload.
        /// </summary>
        public static long SafeGetLastWriteUtcTicks(string path)
        {
            try { return System.IO.File.GetLastWriteTimeUtc(path).Ticks; } catch { return 0; }
        }

        /// <summary>
        /// Returns the first line that is not blank after trimming, already trimmed, or null when
        /// the file has no such line or cannot be read.
        /// </summary>
        public static string SafeReadFirstNonEmptyLine(string path)
        {
            try
            {
                foreach (var line in System.IO.File.ReadLines(path))
                {
                    var t = (line ?? "").Trim();
                    if (!string.IsNullOrEmpty(t))
                        return t;
                }
            }
            catch { /* ignore */ }
            return null;
        }

        /// <summary>
        /// Turns a link's target text into an absolute path by stripping surrounding whitespace and
        /// double quotes and combining a relative value with baseFolder. For example, a link in the
        /// Registrations folder containing ..\Definitions\a.simdef resolves into the sibling
        /// Definitions folder. Blank input or any path error yields null.
        /// </summary>
        public static string ResolveManifestPath(string linkValue, string baseFolder)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(linkValue))
                    return null;

                linkValue = linkValue.Trim().Trim('"');

                if (System.IO.Path.IsPathRooted(linkValue))
                    return System.IO.Path.GetFullPath(linkValue);

                return System.IO.Path.GetFullPath(System.IO.Path.Combine(baseFolder, linkValue));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Compares full paths case-insensitively; two nulls are equal, and a value GetFullPath
        /// rejects is compared as given.
        /// </summary>
        public static bool PathEquals(string a, string b)
        {
            return string.Equals(NormalizePath(a), NormalizePath(b), StringComparison.OrdinalIgnoreCase);
        }

        private static string NormalizePath(string p)
        {
            if (string.IsNullOrWhiteSpace(p)) return p;
            try { return System.IO.Path.GetFullPath(p); } catch { return p; }
        }
    }

    /// <summary>
    /// Tracks one definition file and the manifest last loaded from it. A non-empty expectedId
    /// makes a file with a different UniqueId count as a failure, while Guid.Empty accepts any
    /// non-empty id.
    /// </summary>
    internal sealed class DefinitionReference
    {
        private string _definitionFile;
        private readonly System.Guid expectedId;

        /// <summary>
        /// Path and write ticks seen on the previous TryUpdate; a difference in either one triggers
        /// a reload.
        /// </summary>
        private string _lastDefinitionFile;
        private long _lastTicks;

        private ExternalSimManifest _manifest;

        /// <summary>
        /// Consecutive failed loads. _failureLogged limits the warning to one per run of failures
        /// until a successful load resets it.
        /// </summary>
        private int _failureCount;
        private bool _failureLogged;
        private const int MaxFailures = 3;

        public string DefinitionFile => _definitionFile;
        public ExternalSimManifest Manifest => _manifest;
        /// <summary>
        /// Guid.Empty while no manifest is loaded.
        /// </summary>
        public Guid UniqueId => _manifest?.UniqueId ?? Guid.Empty;

        public DefinitionReference(string definitionFile, Guid expectedId)
        {
            _definitionFile = definitionFile;
            this.expectedId = expectedId;
        }

        /// <summary>
        /// A new path differs from _lastDefinitionFile, so the next TryUpdate reloads.
        /// </summary>
        public void SetDefinitionFile(string newFile)
        {
            _definitionFile = newFile;
        }

        /// <summary>
        /// Returns true only for a change the caller must act on: changed is set when a new or
        /// different manifest replaced the current one, and removed when the current manifest was
        /// dropped after MaxFailures consecutive failures.
        /// </summary>
        public bool TryUpdate(out ExternalSimManifest changed, out bool removed)
        {
            changed = null;
            removed = false;

            var ticks = DefinitionHelpers.SafeGetLastWriteUtcTicks(_definitionFile);
            var needsReload =
                ticks != _lastTicks ||
                _definitionFile != _lastDefinitionFile;

            // After a failure, later calls keep retrying even when the file is unchanged, until
            // the count reaches MaxFailures.
            var inFailureWindow = _failureCount > 0 && _failureCount < MaxFailures;

            _lastDefinitionFile = DefinitionFile;

            if (!needsReload && !inFailureWindow)
                return false;

            _lastTicks = ticks;

            ExternalSimManifest loaded = null;
            string failureReason = null;

            try
            {
                if (!System.IO.File.Exists(_definitionFile))
                {
                    failureReason = "missing file";
                }
                else
                {
                    loaded = ExternalSimManifest.LoadFromFile(_definitionFile);

                    // A manifest without a UniqueId is treated as a failed load.
                    if (loaded == null || loaded.UniqueId == Guid.Empty)
                    {
                        failureReason = "missing/empty UniqueId";
                        loaded = null;
                    }

                    if (expectedId != Guid.Empty && loaded != null && loaded.UniqueId != expectedId)
                    {
                        failureReason = $"UniqueId mismatch, expected {expectedId}, got {loaded.UniqueId}";
                        loaded = null;
                    }
                }
            }
            catch (Exception ex)
            {
                failureReason = $"{ex.GetType().Name}: {ex.Message}";
            }

            if (loaded != null)
            {
                _failureCount = 0;
                _failureLogged = false;

                // The serialized JSON of the loaded and stored manifests is compared, along with
                // the manifest file name. Only a real difference is reported as changed; an
                // identical reload just replaces the stored instance and logs at debug level.
                if (!ReferenceEquals(_manifest, loaded))
                {
                    var oldJson = Newtonsoft.Json.JsonConvert.SerializeObject(loaded);
                    var newJson = Newtonsoft.Json.JsonConvert.SerializeObject(_manifest);

                    if (newJson != oldJson || loaded?.ManifestFileName != _manifest?.ManifestFileName)
                    {
                        Logging.Current.Info($"External sim definition loaded: {loaded.UniqueId} : {loaded.Name} ({System.IO.Path.GetFileName(loaded.ManifestPath)})");

                        _manifest = loaded;
                        changed = loaded;
                        return true;
                    }

                    _manifest = loaded;
                    Logging.Current.Debug($"External sim definition loaded (unchanged): {loaded.UniqueId} : {loaded.Name}");
                }

                return false;
            }
            else
            {
                // With MaxFailures at 3, the first and second failures return false and keep any
                // loaded manifest. The third resets the count to 0 and, if a manifest was loaded,
                // clears it and reports removed. With the count back at 0, no further retry
                // happens until the ticks or the path change.
                _failureCount++;

                if (!_failureLogged)
                {
                    Logging.Current.Warn("External sim definition issue: " + _definitionFile + " -> " + failureReason);
                    _failureLogged = true;
                }

                if (_failureCount < MaxFailures)
                    return false;

                _failureCount = 0;

                if (_manifest != null)
                {
                    Logging.Current.Warn($"External sim definition unloaded after {MaxFailures} failures: {_definitionFile}");
                    _manifest = null;
                    removed = true;
                    return true;
                }

                return false;
            }
        }
    }

    /// <summary>
    /// Tracks one .simlink registration file. Its first non-blank line is resolved to a definition
    /// path, and a DefinitionReference for that path, created with the link's id as the expected
    /// UniqueId, supplies the manifest.
    /// </summary>
    internal sealed class LinkReference
    {
        private int _failureCount;
        private bool _failureLogged;
        private const int MaxFailures = 3;

        private readonly string _linkFile;
        private readonly System.Guid _id;

        private long _lastLinkTicks;
        private string _lastResolvedPath;
        private DefinitionReference _definition;

        public Guid UniqueId => _id;
        public ExternalSimManifest Manifest => _definition?.Manifest;

        public LinkReference(string linkFile, Guid id)
        {
            _linkFile = linkFile;
            _id = id;
        }

        public bool TryUpdate(out ExternalSimManifest changed, out bool removed)
        {
            changed = null;
            removed = false;

            // The link file is read on every call, not only when its write time changes.
            var linkTicks = DefinitionHelpers.SafeGetLastWriteUtcTicks(_linkFile);
            var linkValue = DefinitionHelpers.SafeReadFirstNonEmptyLine(_linkFile);

            var linkFolder = System.IO.Path.GetDirectoryName(_linkFile) ?? string.Empty;
            var resolved = DefinitionHelpers.ResolveManifestPath(linkValue, linkFolder);

            // Compared before the fields are overwritten, so a retargeted link is detected.
            var pathChanged = !DefinitionHelpers.PathEquals(_lastResolvedPath, resolved);

            _lastLinkTicks = linkTicks;
            _lastResolvedPath = resolved;

            // A blank, unreadable or dangling target counts as a failure under the same
            // three-strike rule as DefinitionReference. The first two failures return false and
            // keep the current definition; the third drops it and reports removed if one was
            // loaded.
            if (string.IsNullOrWhiteSpace(resolved) || !System.IO.File.Exists(resolved))
            {
                _failureCount++;

                if (!_failureLogged)
                {
                    Logging.Current.Warn("External sim link issue: " + _linkFile + " -> " + (resolved ?? "(null)"));
                    _failureLogged = true;
                }

                if (_failureCount < MaxFailures)
                    return false;

                _failureCount = 0;

                if (_definition != null)
                {
                    Logging.Current.Warn($"External sim link unloaded after {MaxFailures} failures: {_linkFile}");
                    _definition = null;
                    removed = true;
                    return true;
                }

                return false;
            }


            _failureCount = 0;
            _failureLogged = false;

            // A fresh DefinitionReference starts with no manifest, so its first successful load is
            // reported as a change for this link.
            if (_definition == null || pathChanged || !DefinitionHelpers.PathEquals(_definition.DefinitionFile, resolved))
            {
                _definition = new DefinitionReference(resolved, _id);
            }

            // Passes the inner result through: a new manifest as changed, or the definition's
            // unload as removed. On removal the tracker is discarded, and a later valid target
            // builds a new one.
            if (_definition.TryUpdate(out var def, out var defRemoved))
            {
                if (def != null)
                {
                    changed = def;
                    return true;
                }

                if (defRemoved)
                {
                    _definition = null;
                    removed = true;
                    return true;
                }
            }

            return false;
        }
    }

    public sealed class ExternalSimManifestPollObserver : IDisposable
    {
        /// <summary>
        /// Null arguments become empty arrays, so handlers always receive non-null lists.
        /// </summary>
        public sealed class ManifestsChangedEventArgs : EventArgs
        {
            public ManifestsChangedEventArgs(
                IReadOnlyList<ExternalSimManifest> changedManifests,
                IReadOnlyList<Guid> removedUniqueIds,
                IReadOnlyList<ExternalSimManifest> allManifests)
            {
                ChangedManifests = changedManifests ?? Array.Empty<ExternalSimManifest>();
                RemovedUniqueIds = removedUniqueIds ?? Array.Empty<Guid>();
                AllManifests = allManifests ?? Array.Empty<ExternalSimManifest>();
            }

            public IReadOnlyList<ExternalSimManifest> ChangedManifests { get; }
            public IReadOnlyList<Guid> RemovedUniqueIds { get; }
            public IReadOnlyList<ExternalSimManifest> AllManifests { get; }
        }

        public event EventHandler<ManifestsChangedEventArgs> ManifestsChanged;

        /// <summary>
        /// _gate guards the index dictionaries, the logged sets, _thread and _disposed. _stop is
        /// volatile so the polling thread sees Stop without taking the lock.
        /// </summary>
        private readonly object _gate = new object();
        private Thread _thread;
        private volatile bool _stop;

        /// <summary>
        /// Signalling wakes the polling thread before PollInterval elapses; several signals before
        /// the next wait collapse into one wake-up.
        /// </summary>
        private readonly AutoResetEvent _wake = new AutoResetEvent(false);

        //- Index of currently tracked link files.
        //- Key: link file full path
        //- Value: stateful link tracker
        private Dictionary<string, LinkReference> _linksByFile =
            new Dictionary<string, LinkReference>(StringComparer.OrdinalIgnoreCase);

        //- Index of currently tracked external sim ids.
        //- Key: external sim UniqueId
        //- Value: stateful link tracker currently owning that id
        private Dictionary<Guid, LinkReference> _linksById =
            new Dictionary<Guid, LinkReference>();

        //- Index of currently tracked direct definition files.
        //- Key: definition file full path
        //- Value: stateful direct-definition tracker
        private Dictionary<string, DefinitionReference> _defsByFile =
            new Dictionary<string, DefinitionReference>(StringComparer.OrdinalIgnoreCase);

        //- Bad-link warning filter so invalid filenames are only reported once
        private readonly HashSet<string> _badFileNameLogged =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Ids whose drop-in definition was ignored in favour of a link, so the conflict warning
        /// appears once while the conflict lasts.
        /// </summary>
        private readonly HashSet<Guid> _conflictsLogged = new HashSet<Guid>();

        private bool _disposed;

        /// <summary>
        /// Applies only to the Registrations scan; drop-in definitions always use *.simdef.
        /// </summary>
        public string LinkSearchPattern { get; set; } = "*.simlink";
        public TimeSpan PollInterval { get; set; } = TimeSpan.FromSeconds(1.0);

        /// <summary>
        /// The scan runs inside the constructor, before any handler can be attached, so the initial
        /// set is reachable only through Manifests and not through ManifestsChanged.
        /// </summary>
        public ExternalSimManifestPollObserver()
        {
            //- Make sure the default folders exist.
            System.IO.Directory.CreateDirectory(GetDefaultRegistrationsFolder());
            System.IO.Directory.CreateDirectory(GetDefaultDropInDefinitionsFolder());

            //- Initial scan so the service knows what is already registered when it starts.
            RefreshOnce();
        }

        /// <summary>
        /// Builds a new list under the lock from the current trackers, ordered by UniqueId. First
        /// keeps the link entry for a shared id because link manifests are concatenated ahead of
        /// drop-in ones.
        /// </summary>
        public IReadOnlyList<ExternalSimManifest> Manifests
        {
            get
            {
                lock (_gate)
                {
                    //- Build the final visible set from the two sources.
                    //- One emulator can be visible from at most one source at a time.
                    //- Link-based sources win over direct definition files.
                    return _linksById.Values
                        .Select(r => r.Manifest)
                        .Where(m => m != null)
                        .Concat(_defsByFile.Values
                            .Select(d => d.Manifest)
                            .Where(m => m != null))
                        .GroupBy(m => m.UniqueId)
                        .Select(g => g.First())
                        .OrderBy(m => m.UniqueId)
                        .ToList();
                }
            }
        }

        /// <summary>
        /// A second call is a no-op, and a call after Dispose throws ObjectDisposedException. The
        /// wake signal set afterwards makes the thread's first wait return at once, so two scans
        /// run back to back on start.
        /// </summary>
        public void Start()
        {
            lock (_gate)
            {
                ThrowIfDisposed_NoLock();
                if (_thread != null) return;

                _stop = false;
                _thread = new Thread(ThreadMain)
                {
                    IsBackground = true,
                    Name = "ExternalSimManifestPollObserver",
                    Priority = ThreadPriority.Lowest
                };
                _thread.Start();
            }

            TriggerRefreshSoon();
        }

        /// <summary>
        /// Clears _thread under the lock, then signals the wake event so a waiting thread sees
        /// _stop at once. It waits up to 1.5 seconds for the thread to end; a thread still running
        /// after that is left behind.
        /// </summary>
        public void Stop()
        {
            Thread t;

            lock (_gate)
            {
                t = _thread;
                _thread = null;
                _stop = true;
            }

            _wake.Set();

            if (t != null && t.IsAlive)
            {
                try { t.Join(1500); } catch { /* ignore */ }
            }
        }

        public void TriggerRefreshSoon()
        {
            _wake.Set();
        }

        /// <summary>
        /// Disposing _wake after Stop makes a thread that outlived the join get
        /// ObjectDisposedException from WaitOne and leave its loop. Setting _disposed makes later
        /// Start or RefreshOnce calls throw.
        /// </summary>
        public void Dispose()
        {
            Stop();
            _wake.Dispose();

            lock (_gate)
            {
                _disposed = true;
            }
        }

        /// <summary>
        /// Each pass refreshes and then waits, so the loop ends at most one refresh after _stop is
        /// set; any exception from RefreshOnce is swallowed.
        /// </summary>
        private void ThreadMain()
        {
            while (!_stop)
            {
                try
                {
                    RefreshOnce();
                }
                catch
                {
                    //- Ignore errors so the background thread stays alive.
                }

                try { _wake.WaitOne(PollInterval); }
                catch (ObjectDisposedException) { break; }
            }
        }

        /// <summary>
        /// Runs one full scan under the lock and builds new indexes instead of editing the old
        /// ones, so a vanished file is simply absent from the new maps and its tracker is dropped.
        /// The old maps are still read at the end to find ids that disappeared, so they are
        /// replaced only after those checks.
        /// </summary>
        private void RefreshOnce()
        {
            List<ExternalSimManifest> changedManifests;
            List<Guid> removedIds;
            List<ExternalSimManifest> allManifests;

            lock (_gate)
            {
                ThrowIfDisposed_NoLock();

                changedManifests = new List<ExternalSimManifest>();
                removedIds = new List<Guid>();

                //- ----------------------------------------------------------------
                //- Step 1:
                //- Scan *.simlink files in Registrations folder.
                //- ----------------------------------------------------------------
                var linkFiles = SafeEnumerateFiles(
                        GetDefaultRegistrationsFolder(),
                        LinkSearchPattern,
                        System.IO.SearchOption.TopDirectoryOnly)
                    .OrderBy(p => p, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                //- Keep the old link index to reuse still-valid links
                var oldLinkIndex = _linksByFile;

                //- Rebuild two new indexes while iterating current link files.
                var newLinksByFile =
                    new Dictionary<string, LinkReference>(StringComparer.OrdinalIgnoreCase);
                var newLinksById =
                    new Dictionary<Guid, LinkReference>();

                // Files are handled in case-insensitive sorted order. If two file names parse to
                // the same GUID, for example with and without braces, the later one overwrites the
                // id entry.
                foreach (var linkFile in linkFiles)
                {
                    //- Registration filename must be the external sim UniqueId guid
                    if (!TryParseIdFromLinkFileName(linkFile, out var id))
                    {
                        WarnBadFilenameOnce(linkFile);
                        continue;
                    }

                    //- Reuse the old link reference for the same file if possible
                    if (!oldLinkIndex.TryGetValue(linkFile, out var linkRef))
                    {
                        linkRef = new LinkReference(linkFile, id);
                    }

                    if (linkRef.UniqueId != id)
                    {
                        linkRef = new LinkReference(linkFile, id);
                    }

                    newLinksByFile[linkFile] = linkRef;
                    newLinksById[id] = linkRef;

                    //- Re-evaluate this .simlink and its target definition.
                    if (linkRef.TryUpdate(out var changed, out var removed))
                    {
                        if (changed != null)
                            changedManifests.Add(changed);     //- Definition was changed or added
                        else if (removed)
                            removedIds.Add(linkRef.UniqueId);  //- Link no longer exported usable definition
                    }
                }

                //- ----------------------------------------------------------------
                //- Step 2:
                //- Scan *.simdef files in Definitions folder (recursively).
                //- ----------------------------------------------------------------
                var defFiles = SafeEnumerateFiles(
                        GetDefaultDropInDefinitionsFolder(),
                        "*.simdef",
                        System.IO.SearchOption.AllDirectories)
                    .OrderBy(p => p, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                //- Keep the old direct definition index
                var oldDefs = _defsByFile;

                //- Rebuild direct-definition index while iterating current .simdef files
                var newDefsByFile =
                    new Dictionary<string, DefinitionReference>(StringComparer.OrdinalIgnoreCase);

                foreach (var defFile in defFiles)
                {
                    //- Reuse the old tracker for the same file if possible
                    if (!oldDefs.TryGetValue(defFile, out var defRef))
                    {
                        // Guid.Empty as the expected id lets a drop-in file declare any UniqueId.
                        defRef = new DefinitionReference(defFile,Guid.Empty);
                    }

                    newDefsByFile[defFile] = defRef;

                    //- Re-evaluate definition and capture changes/removals.
                    var previousId = defRef.UniqueId;
                    if (defRef.TryUpdate(out var changed, out var removed))
                    {
                        if (changed != null)
                            changedManifests.Add(changed);
                        else if (removed && previousId != Guid.Empty)
                            removedIds.Add(previousId);
                    }
                }

                //- ----------------------------------------------------------------
                //- Step 3:
                //- Build final visible manifest set
                //- Priority:
                //-   1) .simlink targets
                //-   2) direct .simdef definitions
                //- ----------------------------------------------------------------
                var finalById = new Dictionary<Guid, ExternalSimManifest>();

                //- First add all link-based definitions
                foreach (var kv in newLinksById)
                {
                    // A link whose target was unloaded after three failures has no manifest and
                    // adds nothing here; one with only one or two failures still contributes its
                    // last loaded manifest.
                    var link = kv.Value;
                    var man = link.Manifest;
                    if (man != null)
                        finalById[kv.Key] = man;
                }

                //- Then add direct .simdef definitions only if they do not conflict with a link-based one.
                foreach (var defRef in newDefsByFile.Values)
                {
                    var man = defRef.Manifest;
                    if (man == null)
                        continue;

                    if (finalById.ContainsKey(man.UniqueId))
                    {
                        if (_conflictsLogged.Add(man.UniqueId))
                        {
                            Logging.Current.Warn(
                                $"External sim definition ignored (link has priority): {man.UniqueId} ({man.ManifestPath})");
                        }

                        continue;
                    }

                    finalById[man.UniqueId] = man;
                }

                //- Forget old conflict logging for ids that are no longer visible
                _conflictsLogged.RemoveWhere(id => !finalById.ContainsKey(id));

                //- Record removed ids whose link file disappeared
                foreach (var oldId in _linksById.Keys)
                {
                    // _linksById still holds the previous scan's index here, so every id present
                    // then but absent now is reported.
                    if (!newLinksById.ContainsKey(oldId))
                        removedIds.Add(oldId);
                }

                //- Record removed ids whose drop-in definition file disappeared
                foreach (var kv in oldDefs)
                {
                    // A vanished .simdef is reported only when its id is not still visible from
                    // another source and has not already been listed.
                    var oldMan = kv.Value.Manifest;
                    if (oldMan != null && !newDefsByFile.ContainsKey(kv.Key) &&
                        !finalById.ContainsKey(oldMan.UniqueId) && !removedIds.Contains(oldMan.UniqueId))
                        removedIds.Add(oldMan.UniqueId);
                }

                //- Save rebuilt working indexes for next refresh iteration
                _linksByFile = newLinksByFile;
                // Swapped in only after both removal checks, which read the old maps.
                _linksById = newLinksById;
                _defsByFile = newDefsByFile;

                //- Produce final visible snapshot
                allManifests = finalById.Values.OrderBy(m => m.UniqueId).ToList();
            }

            //- Raise event outside lock so UI/discovery code cannot deadlock this observer
            if (changedManifests.Count > 0 || removedIds.Count > 0)
            {
                // Handlers run on the polling thread and receive this scan's changes together with
                // the full visible set.
                ManifestsChanged?.Invoke(
                    this,
                    new ManifestsChangedEventArgs(changedManifests, removedIds, allManifests));
            }
        }

        /// <summary>
        /// Remembers each bad file name for the observer's lifetime, so a name is warned about once
        /// even if its file is removed and added again.
        /// </summary>
        private void WarnBadFilenameOnce(string linkFile)
        {
            if (_badFileNameLogged.Add(linkFile))
            {
                Logging.Current.Warn(
                    "External sim definition link ignored (bad filename): " + linkFile);
            }
        }

        /// <summary>
        /// The name without its extension must parse as a GUID in any format Guid.TryParse accepts;
        /// anything else leaves id as Guid.Empty and returns false.
        /// </summary>
        private static bool TryParseIdFromLinkFileName(string linkFile, out Guid id)
        {
            id = Guid.Empty;
            try
            {
                var name = System.IO.Path.GetFileNameWithoutExtension(linkFile) ?? string.Empty;
                return Guid.TryParse(name, out id);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Registrations and Definitions are sibling folders under ExternalSims in local
        /// application data, and the constructor creates both.
        /// </summary>
        public static string GetDefaultRegistrationsFolder()
        {
            return System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "SimHub", "ExternalSims", "Registrations");
        }

        public static string GetDefaultDropInDefinitionsFolder()
        {
            return System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "SimHub", "ExternalSims", "Definitions");
        }

        /// <summary>
        /// The listing is materialized inside the try, so enumeration errors are caught too. A
        /// missing folder or any error yields an empty list, which the refresh treats as every
        /// tracked file of that kind being gone.
        /// </summary>
        private static IEnumerable<string> SafeEnumerateFiles(
            string folder,
            string pattern,
            System.IO.SearchOption option)
        {
            try
            {
                if (!System.IO.Directory.Exists(folder))
                    return Enumerable.Empty<string>();

                return System.IO.Directory.EnumerateFiles(folder, pattern, option).ToList();
            }
            catch
            {
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Both callers hold _gate when they call this.
        /// </summary>
        private void ThrowIfDisposed_NoLock()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(ExternalSimManifestPollObserver));
        }
    }
}
