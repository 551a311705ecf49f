/*
 * Computes the on/off phase of a blink from the current frame time.
 */
using System;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers
{
    public static class BlinkExtensions
    {
        public static bool IsBlinking(this MatrixContainerBase item, bool blinkTriggered, int blinkDelay)
        {
            return IsBlinking(blinkTriggered, blinkDelay);
        }

        public static bool IsBlinking(bool blinkTriggered, int blinkDelay)
        {
            // DateTime.Now is used when no plugin data or frame is available.
            var startPeriod = PluginManager.Instance?.LastData?.FrameTime ?? DateTime.Now;
            if (blinkTriggered)
            {
                // One cycle lasts two delays. With a delay of 500, a time-of-day of 12,300 ms
                // gives 300, which is on, and 12,700 ms gives 700, which is off.
                return (startPeriod.TimeOfDay.TotalMilliseconds % (blinkDelay * 2)) < blinkDelay;
            }

            return false;
        }
    }
}
