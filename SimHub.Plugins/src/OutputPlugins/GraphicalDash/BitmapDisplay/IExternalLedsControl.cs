/*
 * Internal contract for external LEDs: connection check, hardware LED count, and setting colors
 * from an array.
 */
using System.Drawing;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay
{
    internal interface IExternalLedsControl
    {
        bool Connected();
        int GetHardwareLedCount();
        void SetLeds(Color[] colors);
    }
}
