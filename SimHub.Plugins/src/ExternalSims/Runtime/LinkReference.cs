/*
 * Follows one *.simlink file. On each poll it reads the first non-blank line, resolves it to a
 * manifest path relative to the link's folder, and hands loading to a DefinitionReference that
 * expects the GUID from the link's file name. A missing or unresolvable target counts as a
 * failure. After three consecutive failures, a loaded manifest is reported as removed.
 */
using System;
using System.IO;

namespace SimHub.Plugins.ExternalSims.Runtime
{
    internal sealed class LinkReference
    {
        private int _failureCount;
        private bool _failureLogged;
        private const int MaxFailures = 3;

        private readonly string _linkFile;
        private readonly Guid _id;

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

        /// <summary>
        /// Unlike DefinitionReference, this re-reads the link file on every call, so an edit takes
        /// effect on the next poll regardless of write time.
        /// </summary>
        public bool TryUpdate(out ExternalSimManifest changed, out bool removed)
        {
            changed = null;
            removed = false;

            var linkTicks = DefinitionHelpers.SafeGetLastWriteUtcTicks(_linkFile);
            var rawLink = DefinitionHelpers.SafeReadFirstNonEmptyLine(_linkFile);

            var linkDir = Path.GetDirectoryName(_linkFile) ?? string.Empty;
            // Relative targets resolve against the link's folder, so a line
            // ..\Definitions\car.simdef points into the sibling Definitions folder.
            var resolved = DefinitionHelpers.ResolveManifestPath(rawLink, linkDir);

            // Two nulls compare equal, so a link that stays unresolvable does not count as
            // changed.
            var resolvedChanged = !DefinitionHelpers.PathEquals(_lastResolvedPath, resolved);

            _lastLinkTicks = linkTicks;
            _lastResolvedPath = resolved;

            if (string.IsNullOrWhiteSpace(resolved) || !File.Exists(resolved))
            {
                _failureCount++;

                if (!_failureLogged)
                {
                    Logging.Current.Warn(
                        "External sim link issue: " + _linkFile + " -> " + (resolved ?? "(null)")
                    );
                    _failureLogged = true;
                }

                // Below the limit nothing is reported, and any loaded definition stays in place.
                if (_failureCount < MaxFailures)
                    return false;

                _failureCount = 0;

                if (_definition != null)
                {
                    Logging.Current.Warn(
                        $"External sim link unloaded after {MaxFailures} failures: {_linkFile}"
                    );
                    _definition = null;
                    removed = true;
                    return true;
                }

                return false;
            }

            // A good resolution clears the link's failure run. The DefinitionReference keeps its
            // own failure count.
            _failureCount = 0;
            _failureLogged = false;

            // A new DefinitionReference starts with no manifest. Retargeting the link therefore
            // reports the target's manifest as changed, even if its content equals the old one.
            if (_definition == null || resolvedChanged || !DefinitionHelpers.PathEquals(_definition.DefinitionFile, resolved))
            {
                // The link's GUID is passed as the expected id, so a target with a different
                // UniqueId is rejected.
                _definition = new DefinitionReference(resolved, _id);
            }

            if (_definition.TryUpdate(out var m, out var defRemoved))
            {
                if (m != null)
                {
                    changed = m;
                    return true;
                }

                if (defRemoved)
                {
                    // The reference is dropped so the next successful resolution creates a fresh
                    // one.
                    _definition = null;
                    removed = true;
                    return true;
                }
            }

            return false;
        }
    }
}
