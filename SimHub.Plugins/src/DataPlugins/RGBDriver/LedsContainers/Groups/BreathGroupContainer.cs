/*
 * Animates a breathing effect over the LEDs produced by the group's content. Each frame,
 * SetResultBase takes the already rendered colours in res and rescales every LED's brightness by
 * one shared factor. That factor follows a repeating four-phase cycle measured from EnabledSince:
 * hold low for StartBreathDuration, rise over BreathDuration, hold high for EndBreathDuration,
 * then fall over BreathDuration. The low and high levels are the percentages BreathStartBrightness
 * and BreathEndBrightness. All durations are in milliseconds, and each setter raises a change
 * notification only when the value actually differs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using System.Windows.Controls;
using TaltaZa.Extensions;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.Group;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups
{
    [ContainerMetadata(100, "Breath group", "Makes group content do a breathing effect", "Effects", false, true)]
    public class BreathGroupContainer : GroupContainerBase, IEffectGroup
    {
        [JsonIgnore]
        public override Control AdditionnalGroupEditor => new BreathGroup() ;

        /// <summary>
        /// Length in milliseconds of each ramp. It counts twice per cycle, once for the rise and
        /// once for the fall.
        /// </summary>
        private int _breathDuration = 1000;
        public int BreathDuration
        {
            get { return _breathDuration; }
            set
            {
                if (_breathDuration != value) {
                    _breathDuration = value;
                    RaisePropertyChanged( nameof(BreathDuration));
                }
            }
        }
        /// <summary>
        /// Milliseconds spent holding the low level at the start of each cycle, before the rise
        /// begins.
        /// </summary>
        private int _startBreathDuration = 100;
        public int StartBreathDuration
        {
            get { return _startBreathDuration; }
            set
            {
                if (_startBreathDuration != value) {
                    _startBreathDuration = value;
                    RaisePropertyChanged( nameof(StartBreathDuration));
                }
            }
        }
        /// <summary>
        /// Milliseconds spent holding the high level between the rise and the fall.
        /// </summary>
        private int _endBreathDuration = 100;
        public int EndBreathDuration
        {
            get { return _endBreathDuration; }
            set
            {
                if (_endBreathDuration != value) {
                    _endBreathDuration = value;
                    RaisePropertyChanged( nameof(EndBreathDuration));
                }
            }
        }
        /// <summary>
        /// Brightness percentage used when the breath factor is 0. BreathEndBrightness is used at
        /// factor 1, and factors in between land between the two.
        /// </summary>
        private int _breathStartBrightness = 0;
        public int BreathStartBrightness
        {
            get { return _breathStartBrightness; }
            set
            {
                if (_breathStartBrightness != value) {
                    _breathStartBrightness = value;
                    RaisePropertyChanged( nameof(BreathStartBrightness));
                }
            }
        }
        private int _breathEndBrightness = 100;
        public int BreathEndBrightness
        {
            get { return _breathEndBrightness; }
            set
            {
                if (_breathEndBrightness != value) {
                    _breathEndBrightness = value;
                    RaisePropertyChanged( nameof(BreathEndBrightness));
                }
            }
        }

        /// <summary>
        /// Returns false, so this effect does not request a background clear; it only rescales its
        /// content's colours.
        /// </summary>
        public override bool RequireBackgroundClear() { return false; }

        /// <summary>
        /// Always reports active; no condition on game data is checked.
        /// </summary>
        protected override bool IsActive(LedsGameData data) { return true; }

        public override LedResult SetResultBase(LedsGameData data, LedResult res, List<Settings.Profile> includedFrom)
        {
            // Prefers the frame time of the last game data, so the animation follows the data
            // clock. It falls back to the wall clock when there is no plugin manager or no data
            // yet.
            var now = PluginManager.Instance?.LastData?.FrameTime ?? System.DateTime.Now;

            var result = new LedResult(HSLPreference) { Position = res.Position };
            // Covers indexes 0 through the highest LED index present in res, rather than
            // res.Width.
            var maxLedCount = res.GetMaximumLedIndex() + 1;

            // With the defaults this is 100 + 100 + 1000 * 2 = 2200 ms per cycle.
            var totalDuration = StartBreathDuration + EndBreathDuration +  BreathDuration * 2;
            // Position inside the current cycle, in milliseconds. If all durations are 0, the
            // double modulo yields NaN, every comparison below is false, and the factor stays 0.
            var cycleTime = (now - EnabledSince).TotalMilliseconds % totalDuration;

            double breathPercent = 0.0;
            // Phase boundaries with the defaults are: 0–100 hold low, 100–1100 rise, 1100–1200
            // hold high, 1200–2200 fall.
            if (cycleTime < StartBreathDuration)
            {
                breathPercent = 0.0;
            }
            else if (cycleTime < StartBreathDuration + BreathDuration)
            {
                //increase breath
                breathPercent = (cycleTime - StartBreathDuration).Map(0, BreathDuration, 0.0, 1.0);
            }
            else if (cycleTime < StartBreathDuration + BreathDuration + EndBreathDuration)
            {
                // Holding at full: the factor stays 1 for EndBreathDuration milliseconds.
                breathPercent = 1.0;
            }
            else if (cycleTime < StartBreathDuration + BreathDuration + EndBreathDuration + BreathDuration)
            {
                // decrease brightness over time
                breathPercent = 1.0 - (cycleTime - (StartBreathDuration + BreathDuration + EndBreathDuration)).Map(0, BreathDuration, 0.0, 1.0);
            }

            
            for (int i = 0; i < maxLedCount; i++) {
                // The 0..1 factor is mapped onto the start/end brightness range and divided by
                // 100. For example, with the defaults at cycleTime 600, (600 − 100) over 1000
                // gives 0.5, which maps to 50 and then 0.5. At cycleTime 1700 the fall gives 1 −
                // 0.5 = 0.5 as well.
                result[i] = result.Brightness(res[i], breathPercent.Map(0.0, 1.0, BreathStartBrightness, BreathEndBrightness) / 100.0, this.HSLPreference);
            }

            return result;
        }
        public BreathGroupContainer()
        {

        }
    }
}
