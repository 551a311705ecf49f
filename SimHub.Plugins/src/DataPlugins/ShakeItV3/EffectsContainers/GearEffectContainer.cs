/*
 * Gear-shift effect container: it exposes one GearShiftEffect, feeds it through a PulseFilter with
 * a base duration of 80, and renders it through a SingleToneOutput. Its saved settings cover
 * RPM-based gain modulation, the shift trigger (GearMode) and the engaging debounce time, all
 * edited through the GearShift control, while GearModes supplies the labelled choices for that
 * control. Three neutral-handling properties are marked Obsolete, but because they lack
 * JsonIgnore, Json.NET still reads and writes them. The test duration comes straight from the
 * pulse filter.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects;
using System.Windows.Controls;
using System.Windows;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    [ShakeItContainerMetadata(20, "Gear shift", "Provides a pulse effect for gear shifting", "Gear")]
    public class GearEffectContainer : EffectsContainerBase<SingleToneOutput>
    {
        /// <summary>
        /// Gain 100 is set in the body after the base constructor has run, so it replaces any base
        /// default. The pulse filter's extra duration is a delegate that is re-evaluated on every
        /// call: with a game update interval under 20 and an output that is a SingleToneOutput in
        /// preemptive mode, it yields 34, and otherwise 0. For example, interval 16 with preemptive
        /// mode on gives 34, while interval 25 gives 0. _filter is already set here because field
        /// initializers run before the constructor body.
        /// </summary>
        public GearEffectContainer()
        {
            Gain = 100;
            _filter.AdditionnalDuration = new Func<double>(() => PluginManager.Instance.GameManager.UpdateInterval < 20
                 ? ((Output as SingleToneOutput)?.UsePrehemptiveMode ?? false ? 34 : 0)
                 : 0);
        }


        /// <summary>
        /// Not saved: the effect object is rebuilt whenever the container is constructed, and it is
        /// the only entry that AvailableEffects returns.
        /// </summary>
        [JsonIgnore] public EffectBase Gear { get; } = new GearShiftEffect("Gear shift");

        protected override IEnumerable<EffectBase> AvailableEffects
        {
            get
            {
                yield return Gear;
            }
        }

        private PulseFilter _filter = new PulseFilter()
        {
            Duration = 80
        };

        private bool _modulateGainUsingRpms;
        public bool ModulateGainUsingRpms
        {
            get { return _modulateGainUsingRpms; }
            set
            {
                if (_modulateGainUsingRpms == value)
                    return;
                _modulateGainUsingRpms = value;
                this.Notify(() => ModulateGainUsingRpms);
            }
        }

        /// <summary>
        /// The RPM feedback range defaults to 90 and 50 percent. Neither setter keeps the minimum
        /// below the maximum.
        /// </summary>
        private int _maxFeedbackRpmPercent = 90;
        public int MaxFeedbackRpmPercent
        {
            get { return _maxFeedbackRpmPercent; }
            set
            {
                if (_maxFeedbackRpmPercent == value)
                    return;
                _maxFeedbackRpmPercent = value;
                this.Notify(() => MaxFeedbackRpmPercent);
            }
        }

        private int _minFeedbackRpmPercent = 50;
        public int MinFeedbackRpmPercent
        {
            get { return _minFeedbackRpmPercent; }
            set
            {
                if (_minFeedbackRpmPercent == value)
                    return;
                _minFeedbackRpmPercent = value;
                this.Notify(() => MinFeedbackRpmPercent);
            }
        }

        [JsonIgnore]
        public IEnumerable<KeyValuePair<GearMode, string>> GearModes
        {
            get
            {
                yield return new KeyValuePair<GearMode, string>(GearMode.Always, "Always (Disengaging and engaging)");
                yield return new KeyValuePair<GearMode, string>(GearMode.WhenDesengagingGear, "When disengaging gear");
                yield return new KeyValuePair<GearMode, string>(GearMode.WhenEngagingGear, "When engaging gear");
            }
        }

        private GearMode _mode = GearMode.Always;
        public GearMode GearMode
        {
            get { return _mode; }
            set
            {
                if (_mode == value)
                    return;
                _mode = value;

                // IsAlwaysGearMode has no field of its own and is computed from GearMode, so it
                // must be notified whenever the mode changes or bound views would show a stale
                // value.
                this.Notify(() => IsAlwaysGearMode);
                this.Notify(() => GearMode);
            }
        }

        [JsonIgnore]
        public bool IsAlwaysGearMode
        {
            get { return GearMode == GearMode.Always; }
        }
        [Obsolete]
        public bool AlwaysIgnoreNeutral
        {
            get { return _alwaysIgnoreNeutral; }
            set
            {
                if (_alwaysIgnoreNeutral == value)
                    return;
                _alwaysIgnoreNeutral = value;
                this.Notify(() => AlwaysIgnoreNeutral);
            }
        }

        private bool _alwaysIgnoreNeutral;

        [Obsolete]
        public bool IgnoreNeutral
        {
            get { return _ignoreneutral; }
            set
            {
                if (_ignoreneutral == value)
                    return;
                _ignoreneutral = value;
                this.Notify(() => IgnoreNeutral);
            }
        }

        private bool _ignoreneutral = true;

        [Obsolete]
        public double NeutralDebouningTime
        {
            get { return _neutralDebouningTime; }
            set
            {
                if (_neutralDebouningTime == value)
                    return;
                _neutralDebouningTime = value;
                this.Notify(() => NeutralDebouningTime);
            }
        }

        private double _neutralDebouningTime = 200;

        public double EngagingDebouningTime
        {
            get { return _engagingDebouningTime; }
            set
            {
                if (_engagingDebouningTime == value)
                    return;
                _engagingDebouningTime = value;
                this.Notify(() => EngagingDebouningTime);
            }
        }

        private double _engagingDebouningTime = 100;

        public override FilterBase Filter
        {
            get { return _filter; }
        }


        protected override UserControl GetEditControl()
        {
            return new GearShift()
            {
                DataContext = this
            };
        }

        /// <summary>
        /// Sets the frequency to 44 and turns preemptive mode off, which also makes the
        /// constructor's extra-duration delegate return 0 for this output.
        /// </summary>
        public override void SetAudioDefaults(SingleToneOutput output)
        {
            output.Frequency = 44;
            output.UsePrehemptiveMode = false;
        }

        /// <summary>
        /// Delegates to the filter returned by Filter, which is the pulse filter created for this
        /// container.
        /// </summary>
        public override double GetTestDuration()
        {
            return Filter.GetTestDuration();
        }
    }

}
