using System.Drawing;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers
{
    public enum ScrollMode
    {
        LeftToRight,
        RightToLeft
    }

    /// <summary>One segment of an RPM bar: LedCount LEDs lit from StartValue on.</summary>
    public class LedSegment
    {
        public int LedCount { get; set; }
        public double StartValue { get; set; }
        public Color NormalColor { get; set; }
        public bool UseBlinkingColor { get; set; }
        public Color BlinkingColor { get; set; }
    }
}

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status.Base
{
    /// <summary>How the speed limiter animation lights the LEDs.</summary>
    public enum LimiterBehavior
    {
        Alternate,
        Alternate2,
        BlinkColor1
    }
}
