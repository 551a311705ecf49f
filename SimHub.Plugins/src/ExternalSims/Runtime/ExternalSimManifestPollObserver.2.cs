/*
 * Polls two folders for external sim definitions and publishes the merged set through the static
 * ManifestsChanged event. Registrations holds *.simlink files named by a GUID, each tracked by a
 * LinkReference. Definitions holds *.simdef files found recursively, each tracked by a
 * DefinitionReference. RefreshOnce rebuilds the tracking dictionaries under _gate, reusing
 * reference objects per file path so their change and failure state survives between polls. It
 * then merges the results, with links taking priority over drop-in definitions that share a
 * UniqueId. The constructor runs one pass synchronously, and Start adds a background thread that
 * repeats it every PollInterval or when woken.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace SimHub.Plugins.ExternalSims.Runtime
{
    public sealed class ExternalSimManifestPollObserver : IDisposable
    {
        /// <summary>
        /// The changed and removed lists hold only one pass's differences. AllManifests is the full
        /// merged set after that pass, sorted by UniqueId. Null arguments become empty arrays.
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

        /// <summary>
        /// Because the event is static, handlers receive events from every instance, including the
        /// first pass run inside the constructor if they subscribed beforehand.
        /// </summary>
        public static event EventHandler<ManifestsChangedEventArgs> ManifestsChanged;

        /// <summary>
        /// Guards the reference dictionaries and the logged sets. RefreshOnce, Manifests, Start,
        /// Stop and Dispose take it.
        /// </summary>
        private readonly object _gate = new object();
        /// <summary>
        /// Wakes the polling thread before its interval ends. TriggerRefreshSoon and Stop set it.
        /// </summary>
        private readonly AutoResetEvent _wake = new AutoResetEvent(false);

        private Thread _thread;
        private volatile bool _stop;
        private bool _disposed;

        /// <summary>
        /// Keys compare case-insensitively, so paths that differ only in case map to the same
        /// reference.
        /// </summary>
        private Dictionary<string, LinkReference> _linksByFile = new Dictionary<string, LinkReference>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<Guid, LinkReference> _linksById = new Dictionary<Guid, LinkReference>();
        private Dictionary<string, DefinitionReference> _defsByFile = new Dictionary<string, DefinitionReference>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Records which bad link names and id conflicts were already warned about, so each is
        /// logged once rather than on every poll.
        /// </summary>
        private readonly HashSet<string> _badFileNameLogged = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<Guid> _conflictsLogged = new HashSet<Guid>();

        public string LinkSearchPattern { get; set; } = "*.simlink";
        public TimeSpan PollInterval { get; set; } = TimeSpan.FromSeconds(1);

        public ExternalSimManifestPollObserver()
        {
            Directory.CreateDirectory(GetDefaultRegistrationsFolder());
            Directory.CreateDirectory(GetDefaultDropInDefinitionsFolder());
            RefreshOnce();
        }

        /// <summary>
        /// Builds the set on demand from the current references. Link manifests are concatenated
        /// first, so GroupBy then First keeps the link when a definition shares its UniqueId.
        /// </summary>
        public IReadOnlyList<ExternalSimManifest> Manifests
        {
            get
            {
                lock (_gate)
                {
                    return _linksById.Values
                        .Select(r => r.Manifest)
                        .Where(m => m != null)
                        .Concat(_defsByFile.Values.Select(d => d.Manifest).Where(m => m != null))
                        .GroupBy(m => m.UniqueId)
                        .Select(g => g.First())
                        .OrderBy(m => m.UniqueId)
                        .ToList();
                }
            }
        }

        public void Start()
        {
            lock (_gate)
            {
                ThrowIfDisposed_NoLock();
                // A second Start while a thread exists does nothing.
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

            // Called outside the lock to force an immediate pass instead of waiting a full
            // interval.
            TriggerRefreshSoon();
        }

        public void Stop()
        {
            Thread t;

            lock (_gate)
            {
                // The field is cleared under the lock so a later Start can create a new thread.
                // Join runs outside the lock because the running RefreshOnce needs _gate to
                // finish.
                t = _thread;
                _thread = null;
                _stop = true;
            }

            _wake.Set();

            if (t != null && t.IsAlive)
            {
                // Waits at most 1.5 s. The thread is a background thread, so if it is still
                // running it won't keep the process alive.
                try { t.Join(1500); } catch { }
            }
        }

        public void TriggerRefreshSoon() => _wake.Set();

        public void Dispose()
        {
            Stop();
            // Once the wait handle is disposed, a thread still waiting throws
            // ObjectDisposedException, which ends ThreadMain's loop.
            _wake.Dispose();

            lock (_gate)
                _disposed = true;
        }

        private void ThreadMain()
        {
            while (!_stop)
            {
                // Exceptions from a pass are swallowed so the loop keeps polling until _stop is
                // set.
                try { RefreshOnce(); }
                catch {  }

                try { _wake.WaitOne(PollInterval); }
                catch (ObjectDisposedException) { break; }
            }
        }

        private void RefreshOnce()
        {
            List<ExternalSimManifest> changedAll;
            List<Guid> removedAll;
            List<ExternalSimManifest> finalSnapshot;

            lock (_gate)
            {
                ThrowIfDisposed_NoLock();

                changedAll = new List<ExternalSimManifest>();
                removedAll = new List<Guid>();

                // Only the top level of the registrations folder is scanned.
                var linlFilesList = SafeEnumerateFiles(GetDefaultRegistrationsFolder(), LinkSearchPattern, SearchOption.TopDirectoryOnly).ToList();
                var oldLinksByFile = _linksByFile;
                var newLinksByFile = new Dictionary<string, LinkReference>(StringComparer.OrdinalIgnoreCase);
                var newLinksById = new Dictionary<Guid, LinkReference>();

                // Sorting keeps the processing order stable between polls. That order decides
                // which file wins in newLinksById when two names parse to the same GUID, such as
                // the plain and brace-wrapped forms.
                foreach (var linkFile in linlFilesList.OrderBy(p => p, StringComparer.OrdinalIgnoreCase))
                {
                    // The file name itself must be a GUID, and that GUID becomes the expected
                    // UniqueId of the manifest the link points to.
                    if (!TryParseIdFromLinkFileName(linkFile, out var id))
                    {
                        WarnBadFilenameOnce(linkFile);
                        continue;
                    }

                    // Reusing the previous LinkReference keeps its failure count and loaded
                    // definition. A new one starts empty and loads on its first TryUpdate.
                    if (!oldLinksByFile.TryGetValue(linkFile, out var lr))
                        lr = new LinkReference(linkFile, id);

                    if (lr.UniqueId != id)
                        lr = new LinkReference(linkFile, id);

                    newLinksByFile[linkFile] = lr;
                    newLinksById[id] = lr;

                    // A removal only shows up here after the reference's three-failure limit is
                    // reached.
                    if (lr.TryUpdate(out var m, out var removed))
                    {
                        if (m != null) changedAll.Add(m);
                        else if (removed) removedAll.Add(lr.UniqueId);
                    }
                }

                // Drop-in definitions are searched in all subfolders.
                var defFilesList = SafeEnumerateFiles(
                    GetDefaultDropInDefinitionsFolder(),
                    "*.simdef",
                    SearchOption.AllDirectories).ToList();

                var oldDefsByFile = _defsByFile;
                var newDefsByFile = new Dictionary<string, DefinitionReference>(StringComparer.OrdinalIgnoreCase);

                foreach (var defFile in defFilesList.OrderBy(p => p, StringComparer.OrdinalIgnoreCase))
                {
                    if (!oldDefsByFile.TryGetValue(defFile, out var dr))
                        dr = new DefinitionReference(defFile, Guid.Empty);

                    newDefsByFile[defFile] = dr;

                    // Captured before TryUpdate because after a removal Manifest is null and
                    // UniqueId reads as Guid.Empty.
                    var previousId = dr.UniqueId;
                    if (dr.TryUpdate(out var dm, out var dRemoved))
                    {
                        if (dm != null) changedAll.Add(dm);
                        else if (dRemoved && previousId != Guid.Empty) removedAll.Add(previousId);
                    }
                }

                // Merge step: links first, then each definition whose UniqueId is not already
                // taken by a link or an earlier definition.
                var finalById = new Dictionary<Guid, ExternalSimManifest>();

                foreach (var kv in newLinksById)
                {
                    var m = kv.Value.Manifest;
                    if (m != null) finalById[kv.Key] = m;
                }

                foreach (var d in newDefsByFile.Values)
                {
                    var m = d.Manifest;
                    if (m == null) continue;

                    // Skipped definitions stay tracked in _defsByFile and reappear in the result
                    // once the entry holding their id is gone.
                    if (finalById.ContainsKey(m.UniqueId))
                    {
                        if (_conflictsLogged.Add(m.UniqueId))
                        {
                            Logging.Current.Warn(
                                $"External sim definition ignored (link has priority): {m.UniqueId} ({m.ManifestPath})"
                            );
                        }
                        continue;
                    }

                    finalById[m.UniqueId] = m;
                }

                // Forgets ids that are no longer present at all, so a conflict warning can be
                // logged again if the id comes back.
                _conflictsLogged.RemoveWhere(id => !finalById.ContainsKey(id));

                // Link files that disappeared since the last pass are reported by the GUID from
                // their name, whether or not they had a manifest loaded.
                foreach (var oldId in _linksById.Keys)
                {
                    if (!newLinksById.ContainsKey(oldId))
                        removedAll.Add(oldId);
                }

                // A deleted definition file is reported only if it had a loaded manifest and no
                // remaining link or definition still provides that id.
                foreach (var kv in oldDefsByFile)
                {
                    var oldDefId = kv.Value.UniqueId;
                    if (!newDefsByFile.ContainsKey(kv.Key) && oldDefId != Guid.Empty && !finalById.ContainsKey(oldDefId))
                        removedAll.Add(oldDefId);
                }

                // Swapping in the new dictionaries drops the references of files that vanished.
                _linksByFile = newLinksByFile;
                _linksById = newLinksById;
                _defsByFile = newDefsByFile;

                // Taken inside the lock so the event carries a view consistent with the
                // dictionaries.
                finalSnapshot = finalById.Values.OrderBy(m => m.UniqueId).ToList();
            }

            // Raised after _gate is released, so handlers never run while the lock is held.
            // Nothing is raised when the pass found no difference.
            if (changedAll.Count > 0 || removedAll.Count > 0)
            {
                ManifestsChanged?.Invoke(
                    this,
                    new ManifestsChangedEventArgs(changedAll, removedAll, finalSnapshot)
                );
            }
        }

        private void WarnBadFilenameOnce(string linkFile)
        {
            // HashSet.Add returns false for a path already warned about. Entries are never
            // removed, so each bad name is warned about at most once.
            if (_badFileNameLogged.Add(linkFile))
                Logging.Current.Warn("External sim definition link ignored (bad filename): " + linkFile);
        }

        private static bool TryParseIdFromLinkFileName(string linkFile, out Guid id)
        {
            id = Guid.Empty;
            try
            {
                var name = Path.GetFileNameWithoutExtension(linkFile);
                // Guid.TryParse accepts several layouts, such as plain hyphenated and
                // brace-wrapped, so either form is a valid link name.
                return Guid.TryParse(name, out id);
            }
            catch { return false; }
        }

        public static string GetDefaultRegistrationsFolder() => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "SimHub", "ExternalSims", "Registrations");

        public static string GetDefaultDropInDefinitionsFolder() => Path.Combine(
           Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
           "SimHub", "ExternalSims", "Definitions");

        private static IEnumerable<string> SafeEnumerateFiles(string folder, string pattern, SearchOption option)
        {
            try
            {
                if (!Directory.Exists(folder))
                    return Enumerable.Empty<string>();

                // ToList runs inside the try because EnumerateFiles is lazy. Without it, errors
                // during enumeration would surface in RefreshOnce instead of yielding an empty
                // list.
                return Directory.EnumerateFiles(folder, pattern, option).ToList();
            }
            catch
            {
                return Enumerable.Empty<string>();
            }
        }

        private void ThrowIfDisposed_NoLock()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(ExternalSimManifestPollObserver));
        }
    }
}
