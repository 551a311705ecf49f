/*
 * Internal LED control contract: check the connection, read the hardware LED count, push a Color
 * array.
 */
using System.Drawing;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay
{
    interface IExternalLedsControl
    {
        bool Connected();
        int GetHardwareLedCount();
        void SetLeds(Color[] colors);
    }
}
