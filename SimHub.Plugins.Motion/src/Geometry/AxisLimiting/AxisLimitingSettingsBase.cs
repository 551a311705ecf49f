/*
 * Provides the AxisLimitingChanged event and the public method AxisLimit calls to raise it; with
 * no subscribers, nothing happens.
 */
using SimHub.Plugins.Motion.Contracts;
using SD = System.Math;

namespace SimHub.Plugins.Motion.Geometry.AxisLimiting
{
    public class AxisLimitingSettingsBase : IAxisLimitingSettings
    {
        public event System.EventHandler AxisLimitingChanged;

        public void InvokeAxisLimitingChanged()
        {
            AxisLimitingChanged?.Invoke(this, new System.EventArgs());
        }
    }
}
