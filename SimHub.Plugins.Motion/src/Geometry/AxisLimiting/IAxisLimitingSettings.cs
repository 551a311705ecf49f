/*
 * Declares AxisLimitingChanged plus InvokeAxisLimitingChanged, a public member named for it, since
 * C# lets only the implementer raise events.
 */
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Models;
using System;

namespace SimHub.Plugins.Motion.Geometry.AxisLimiting
{
    public interface IAxisLimitingSettings
    {
        void InvokeAxisLimitingChanged();

        event EventHandler AxisLimitingChanged;
    }
}
