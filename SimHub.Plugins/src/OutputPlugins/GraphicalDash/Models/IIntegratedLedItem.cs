/*
 * A dash item with its own RGB LED driver and a settable LED count.
 */
using SimHub.Plugins.DataPlugins.RGBDriver;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public interface IIntegratedLedItem
    {
        RGBLedsDriver RGBLedsDriver { get; }

        int LedCount { get; set; }
    }
}
