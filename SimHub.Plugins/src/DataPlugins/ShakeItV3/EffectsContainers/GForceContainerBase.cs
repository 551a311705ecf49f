/*
 * Abstract base that gives tone-output effect containers a shared set of saved tuning values: two
 * integer force bounds, a maximum percentage and an automatic-maximum switch, plus one
 * runtime-only value, CurrentAutoMaxG. Subclasses inherit a single SimpleGammaFilter instance,
 * exposed through Filter, and the GForce edit control. That control binds directly to the
 * container instance, so edits go through these property setters. Each setter returns early when
 * the value is unchanged and calls Notify only after storing a new value, so assigning the same
 * value twice raises nothing.
 */
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects;
using System.Windows;
using Microsoft.Win32;
using SimHub.Plugins.DataPlugins.ShakeItV3;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    public abstract class GForceContainerBase : EffectsContainerBase<ToneOutput>
    {
        /// <summary>
        /// One filter instance per container, created with GammaValue 1. Filter returns this same
        /// object every time, so settings made on it last for the container's lifetime.
        /// </summary>
        private SimpleGammaFilter filter = new SimpleGammaFilter() { GammaValue = 1};

        /// <summary>
        /// Defaults are LowForce 4 and HighForce 6. No setter checks that the low value stays below
        /// the high one.
        /// </summary>
        private int _lowForce = 4;
        private int _highForce = 6;
        private double _maxGPercent = 90;


        public override FilterBase Filter
        {
            get { return filter; }
        }


        protected override UserControl GetEditControl()
        {
            return new GForce()
            {
                DataContext = this
            };
        }



        public int LowForce
        {
            get { return _lowForce; }
            set
            {
                if (_lowForce == value)
                    return;
                _lowForce = value;
                this.Notify(() => LowForce);
            }
        }

        public int HighForce
        {
            get { return _highForce; }
            set
            {
                if (_highForce == value)
                    return;
                _highForce = value;
                this.Notify(() => HighForce);
            }
        }

        public double MaxGPercent
        {
            get { return _maxGPercent; }
            set
            {
                if (_maxGPercent == value)
                    return;
                _maxGPercent = value;
                this.Notify(() => MaxGPercent);
            }
        }

        private bool _autoMaxG = true;
        public bool AutoMaxG
        {
            get { return _autoMaxG; }
            set
            {
                if (_autoMaxG == value)
                    return;
                _autoMaxG = value;
                this.Notify(() => AutoMaxG);
            }
        }

        /// <summary>
        /// JsonIgnore keeps this value out of the saved container, so it is runtime state only,
        /// unlike AutoMaxG, which is persisted.
        /// </summary>
        private double _currentAutoMaxG;
        [JsonIgnore]
        public double CurrentAutoMaxG
        {
            get { return _currentAutoMaxG; }
            set
            {
                if (_currentAutoMaxG == value)
                    return;
                _currentAutoMaxG = value;
                this.Notify(() => CurrentAutoMaxG);
            }
        }

        /// <summary>
        /// Sets tone defaults with the high-frequency option turned off and a base frequency of 44.
        /// </summary>
        public override void SetAudioDefaults(ToneOutput output)
        {
            output.UseHighFrequency = false;
            output.Frequency = 44;
            output.Frequency = 44;
        }
    }
}
