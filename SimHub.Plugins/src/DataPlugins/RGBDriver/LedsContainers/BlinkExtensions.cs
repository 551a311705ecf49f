/*
 * Decides whether a blinking item is in its lit phase, timed from the last frame's time or,
 * failing that, the clock.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using System;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers
{
    public static class BlinkExtensions
    {
        public static bool IsBlinking(this LedsContainerBase item, bool blinkTriggered, int blinkDelay)
        {
            return IsBlinking(blinkTriggered, blinkDelay);
        }

        public static bool IsBlinking(bool blinkTriggered, int blinkDelay)
        {
            var currentTime = PluginManager.Instance?.LastData?.FrameTime ?? DateTime.Now;
            if (blinkTriggered)
            {
                // The cycle lasts twice the delay; with 250 ms, times 0–249 into each 500 ms cycle
                // return true.
                return currentTime.TimeOfDay.TotalMilliseconds % (blinkDelay * 2) < blinkDelay;
            }

            return false;
        }
    }
}
