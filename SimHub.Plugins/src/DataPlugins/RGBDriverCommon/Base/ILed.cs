using System.Drawing;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.Base
{
    // Settings contracts of the LED effects, read by the editors and by ILed_BlinkExtensions.
    public interface ILed_LedCount { int LedCount { get; set; } }

    public interface ILed_SingleColor { Color Color { get; set; } }

    public interface ILed_IdleColor { Color IdleColor { get; set; } }

    public interface ILed_Multiple { }

    public interface ILed_RightToLeft { bool RightToLeft { get; set; } }

    /// <summary>
    /// BlinkDelay is the single timing that every blink contract shares.
    /// </summary>
    public interface ILed_Blink { int BlinkDelay { get; set; } }

    public interface ILed_SwitchableBlink : ILed_Blink { bool BlinkEnabled { get; set; } }

    public interface ILed_DualTimingBlink : ILed_Blink
    {
        int OffDelay { get; set; }
        int OnDelay { get; set; }
        bool DualBlinkTimingEnabled { get; set; }
    }

    /// <summary>
    /// Dual timing with an on/off switch; BlinkEnabled is declared again because this does not
    /// derive from ILed_SwitchableBlink.
    /// </summary>
    public interface ILed_SwitchableDualTimingBlink : ILed_DualTimingBlink { bool BlinkEnabled { get; set; } }

    /// <summary>
    /// Every gradient also carries a direction through ILed_RightToLeft.
    /// </summary>
    public interface ILed_Gradient : ILed_RightToLeft
    {
        Color StartColor { get; set; }
        Color EndColor { get; set; }
        bool GradientOnAll { get; set; }
        bool UseLedDimming { get; set; }
    }
}
