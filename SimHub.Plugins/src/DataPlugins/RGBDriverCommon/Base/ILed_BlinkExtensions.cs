/*
 * Decides, from an LED's blink settings, whether the current moment falls in the true phase of its
 * blink cycle. Disabled switchable blinks, and any call with blinkTriggered false, give false. The
 * phase comes from the last game frame's UTC time, or the clock when no frame is available, so
 * calls within one frame share a phase.
 */
using System;

using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.Base
{
    public static class ILed_BlinkExtensions
    {
        public static bool IsBlinking(this ILed_Blink blink, bool blinkTriggered)
        {
            if (blink is ILed_SwitchableBlink
                && !((ILed_SwitchableBlink)blink).BlinkEnabled)
            {
                return false;
            }

            if (blink is ILed_SwitchableDualTimingBlink
                && !((ILed_SwitchableDualTimingBlink)blink).BlinkEnabled)
            {
                return false;
            }

            var frameTimeUtc = PluginManager.Instance?.LastData?.FrameTimeUTC ?? DateTime.UtcNow;

            if (blink is ILed_SwitchableDualTimingBlink
                && ((ILed_SwitchableDualTimingBlink)blink).DualBlinkTimingEnabled)
            {
                // Dual timing uses a cycle of OffDelay plus OnDelay and is true in its last
                // OffDelay part: with OnDelay 300 and OffDelay 200, a remainder of 350 gives true
                // and 100 gives false.
                var modulo = frameTimeUtc.TimeOfDay.TotalMilliseconds % (((ILed_SwitchableDualTimingBlink)blink).OffDelay + ((ILed_SwitchableDualTimingBlink)blink).OnDelay);
                if (blinkTriggered)
                    return modulo < ((ILed_SwitchableDualTimingBlink)blink).OnDelay ? false : true;
                else
                    return false;
            }

            // Single timing is true in the first half of a cycle twice BlinkDelay long: with
            // BlinkDelay 250, 1120 ms leaves 120, below 250, so true. A BlinkDelay of 0 makes the
            // remainder NaN, so the result is false.
            if (blinkTriggered)
                return (frameTimeUtc.TimeOfDay.TotalMilliseconds % (blink.BlinkDelay * 2)) < blink.BlinkDelay;
            else
                return false;
        }
    }
}
