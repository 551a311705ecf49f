/*
 * Decides whether a blinking LED is in its on phase, using the time of day of the current frame,
 * or the system clock when no frame is available, so every LED with the same timing blinks in
 * step.
 */
using System;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers
{
    /// <summary>
    /// Extensions for ILed_Blink
    /// </summary>
    public static class ILed_BlinkExtensions
    {
        public static bool IsBlinking(this ILed_Blink blink, bool blinkTriggered)
        {
            if (blink is ILed_SwitchableBlink switchableBlink && !switchableBlink.BlinkEnabled) return false;

            if (blink is ILed_SwitchableDualTimingBlink dualSwitchableBlink && !dualSwitchableBlink.BlinkEnabled) return false;
            //Can not easily do bindings for extensions, so settings are checkd programatically
            
            var now = PluginManager.Instance?.LastData?.FrameTime ?? DateTime.Now;

            if (blink is ILed_SwitchableDualTimingBlink dualBlink && dualBlink.DualBlinkTimingEnabled)
            {
                if (blinkTriggered)
                {
                    // With OnDelay 300 and OffDelay 700 the cycle is 1000 ms: lit when the
                    // millisecond of day modulo 1000 is under 300.
                    return now.TimeOfDay.TotalMilliseconds % (dualBlink.OffDelay + dualBlink.OnDelay) < dualBlink.OnDelay;
                }
                return false;
            }

            if (blinkTriggered)
                return (now.TimeOfDay.TotalMilliseconds % (blink.BlinkDelay * 2)) < blink.BlinkDelay;
            return false;
        }
    }
}
