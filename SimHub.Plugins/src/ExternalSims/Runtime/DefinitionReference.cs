/*
 * Tracks one manifest file and decides on each poll whether it was loaded, changed or should be
 * dropped. TryUpdate re-reads the file only when its write time or path changed, or while a failed
 * load is being retried. A successful load is compared with the previous one by JSON content, and
 * only three consecutive failures unload a manifest that was loaded before. The caller drives the
 * polling and supplies an expected UniqueId, or Guid.Empty to accept any.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace SimHub.Plugins.ExternalSims.Runtime
{
    internal sealed class DefinitionReference
    {
        private string _definitionFile;
        /// <summary>
        /// When this is not Guid.Empty, a loaded manifest with any other UniqueId counts as a
        /// failure.
        /// </summary>
        private readonly Guid expectedId;
        private string _lastDefinitionFile;
        private long _lastTicks;
        private ExternalSimManifest _manifest;

        /// <summary>
        /// Number of consecutive failed loads. It is reset on success and again after reaching
        /// MaxFailures.
        /// </summary>
        private int _failureCount;
        /// <summary>
        /// Limits warnings to one per run of failures. Only a successful load clears it.
        /// </summary>
        private bool _failureLogged;
        private const int MaxFailures = 3;

        public string DefinitionFile => _definitionFile;
        public ExternalSimManifest Manifest => _manifest;
        public Guid UniqueId => _manifest?.UniqueId ?? Guid.Empty;

        public DefinitionReference(string definitionFile, Guid expectedId)
        {
            _definitionFile = definitionFile;
            this.expectedId = expectedId;
        }

        public void SetDefinitionFile(string newFile)
        {
            _definitionFile = newFile;
        }

        /// <summary>
        /// Returns true only when the caller must act. Either changed holds a new or modified
        /// manifest, or removed is true because the loaded manifest was dropped. Reloads with
        /// identical content, and failures below the limit, return false.
        /// </summary>
        public bool TryUpdate(out ExternalSimManifest changed, out bool removed)
        {
            changed = null;
            removed = false;

            var ticks = DefinitionHelpers.SafeGetLastWriteUtcTicks(_definitionFile);

            // _lastDefinitionFile starts null, so the first call on a non-null path always
            // attempts a load.
            var tryAnyway = (ticks != _lastTicks) || (_definitionFile != _lastDefinitionFile);

            // After a failure, the following polls retry even if the file is untouched, until
            // MaxFailures. With a one-second poll, a broken file is retried twice more and given
            // up on the third failure.
            bool failureRetry = (_failureCount > 0) && (_failureCount < MaxFailures);

            // Recorded before the early return, so a path set through SetDefinitionFile forces
            // exactly one load attempt.
            _lastDefinitionFile = DefinitionFile;

            if (!tryAnyway && !failureRetry)
                return false;

            _lastTicks = ticks;

            ExternalSimManifest newManifest = null;
            string failReason = null;

            try
            {
                if (!File.Exists(_definitionFile))
                {
                    failReason = "missing file";
                }
                else
                {
                    newManifest = ExternalSimManifest.LoadFromFile(_definitionFile);

                    if (newManifest == null || newManifest.UniqueId == Guid.Empty)
                    {
                        failReason = "missing/empty UniqueId";
                        newManifest = null;
                    }

                    // Runs after the empty-id check, so newManifest may already be null here. The
                    // null test keeps the earlier failReason in that case.
                    if (expectedId != Guid.Empty && newManifest != null && newManifest.UniqueId != expectedId)
                    {
                        failReason = $"UniqueId mismatch, expected {expectedId}, got {newManifest.UniqueId}";
                        newManifest = null;
                    }
                }
            }
            catch (Exception ex)
            {
                failReason = $"{ex.GetType().Name}: {ex.Message}";
            }

            if (newManifest != null)
            {
                _failureCount = 0;
                _failureLogged = false;

                if (!object.ReferenceEquals(_manifest, newManifest))
                {
                    // Serializing both to JSON compares content rather than identity. A null
                    // _manifest serializes to "null", so the first successful load always counts
                    // as created. A change in ManifestFileName alone also counts.
                    var wasCreatedOrChange =
                        JsonConvert.SerializeObject(newManifest) != JsonConvert.SerializeObject(_manifest) ||
                        newManifest?.ManifestFileName != _manifest?.ManifestFileName;

                    if (wasCreatedOrChange)
                    {
                        Logging.Current.Info(
                            $"External sim definition loaded: {newManifest.UniqueId} : {newManifest.Name} ({Path.GetFileName(newManifest.ManifestPath)})"
                        );

                        _manifest = newManifest;
                        changed = newManifest;
                        return true;
                    }

                    // The content is identical, but the fresh instance is kept so Manifest
                    // reflects the latest load. Callers are not notified.
                    _manifest = newManifest;

                    Logging.Current.Debug(
                        $"External sim definition loaded (unchanged): {newManifest.UniqueId} : {newManifest.Name}"
                    );
                    return false;
                }

                return false;
            }

            // Failure path: count the failure, warn once, and give up only at MaxFailures.
            _failureCount++;

            if (!_failureLogged)
            {
                Logging.Current.Warn(
                    "External sim definition issue: " + _definitionFile + " -> " + failReason
                );
                _failureLogged = true;
            }

            if (_failureCount < MaxFailures)
                return false;

            // After giving up, the count is back at 0, so further attempts happen only when the
            // file's write time or path changes again.
            _failureCount = 0;

            // A manifest that was never loaded is not reported as removed.
            if (_manifest != null)
            {
                Logging.Current.Warn(
                    $"External sim definition unloaded after {MaxFailures} failures: {_definitionFile}"
                );
                _manifest = null;
                removed = true;
                return true;
            }

            return false;
        }
    }
}
