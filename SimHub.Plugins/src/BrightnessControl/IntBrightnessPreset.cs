/*
 * Two concrete presets, one for integer and one for floating-point brightness, each map the raw
 * value onto a 0–100 percent scale against a fixed MaxValue. maxValue and onChange come in
 * opposite parameter order in the two constructors.
 */
using Newtonsoft.Json;

using System;


namespace SimHub.Plugins.BrightnessControl
{
    public class IntBrightnessPreset : BrightnessPreset<int>
    {
        /// <summary>
        /// With MaxValue 255, setting 50 percent gives Math.Round(127.5) = 128, which reads back as
        /// about 50.2 percent.
        /// </summary>
        [JsonIgnore]
        public override double BrightnessPercent { get => (double)Brightness / MaxValue * 100d; set => Brightness = (int)Math.Round(value / 100d * MaxValue); }
        [JsonIgnore]
        public int MaxValue { get; }


        public IntBrightnessPreset(int defaultBrightness, int maxValue = 100, Action onChange = null) : base(defaultBrightness, onChange) 
        {
            MaxValue = maxValue;
        }
    }

    public class DoubleBrightnessPreset : BrightnessPreset<double>
    {
        [JsonIgnore]
        public override double BrightnessPercent { get => Brightness / MaxValue * 100d; set => Brightness = value / 100d * MaxValue; }
        [JsonIgnore]
        public double MaxValue { get; }

        public DoubleBrightnessPreset(double defaultBrightness, Action onChange = null, double maxValue = 100d) : base(defaultBrightness, onChange)
        {
            MaxValue = maxValue;
        }
    }

}
