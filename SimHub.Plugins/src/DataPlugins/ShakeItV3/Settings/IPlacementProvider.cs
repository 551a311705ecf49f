/*
 * Internal contract for a source of FFB placements that says whether it is a group or a
 * conditional group and raises PlacementChanged when they change.
 */
using System;
using System.Collections.Generic;

using GameReaderCommon.Enums;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings
{
    internal interface IPlacementProvider
    {
        IEnumerable<FFBPlacement> GetPlacements();

        bool IsGroup { get; }

        bool IsConditionalGroup { get; }

        event EventHandler PlacementChanged;
    }
}
