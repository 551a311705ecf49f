/*
 * Decides whether a device definition id is allowed by a stored list. Both the queried id and each
 * list entry are trimmed, stripped of one known suffix, and then compared case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public sealed class DashboardDeviceScope
    {
        public int SchemaVersion { get; set; } = 1;

        public List<string> AllowedDeviceDefinitionIds { get; set; } = new List<string>();

        public bool Allows(string deviceDefinitionId)
        {
            var normalizedDeviceId = NormalizeDeviceDefinitionId(deviceDefinitionId);
            // Null or blank input is never allowed. So is an id made only of a suffix, which
            // normalizes to an empty string.
            if (string.IsNullOrWhiteSpace(normalizedDeviceId))
            {
                return false;
            }

            // A null list is treated as empty, so it allows nothing.
            return (AllowedDeviceDefinitionIds ?? Enumerable.Empty<string>()).Any(i => string.Equals(NormalizeDeviceDefinitionId(i), normalizedDeviceId, StringComparison.InvariantCultureIgnoreCase));
        }

        public static string NormalizeDeviceDefinitionId(string deviceDefinitionId)
        {
            var normalized = deviceDefinitionId?.Trim();
            if (string.IsNullOrWhiteSpace(normalized))
            {
                return null;
            }

            // Only the first matching suffix is removed, so "Dash_Embedded" becomes "Dash", while
            // "Dash_Embedded_UserProject" keeps "Dash_Embedded".
            foreach (var suffix in new[] { "_InstalledPack", "_Embedded", "_UserProject" })
            {
                if (normalized.EndsWith(suffix, StringComparison.InvariantCultureIgnoreCase))
                {
                    return normalized.Substring(0, normalized.Length - suffix.Length);
                }
            }

            return normalized;
        }
    }
}
