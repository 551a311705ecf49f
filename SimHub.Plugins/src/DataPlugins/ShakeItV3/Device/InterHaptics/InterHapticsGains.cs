/*
 * Per-profile Interhaptics settings. They hold separate gain sets for vibrations and pulses, and
 * the flag that decides whether pulse-capable effects are sent as pulses. The output manager reads
 * them from the current profile and sends both gain sets with every update.
 */
using global::InterHaptics.Contracts;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using System.Timers;
using System.Windows.Media.Effects;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.InterHaptics
{
    public class InterHapticsGains : AbstractSettingsBase
    {
        /// <summary>
        /// On by default, so pulse effects are sent as pulses unless the user turns this off.
        /// </summary>
        private bool _ConvertPulsesToTranscients = true;

        /// <summary>
        /// The getter has no setter, so the gain objects are edited in place and never replaced.
        /// </summary>
        public Gains VibrationsGains { get; } = new Gains();

        public Gains PulsesGains { get; } = new Gains();

        public bool ConvertPulsesToTranscients
        {
            get
            {
                return _ConvertPulsesToTranscients;
            }
            set
            {
                if (_ConvertPulsesToTranscients == value)
                {
                    return;
                }

                _ConvertPulsesToTranscients = value;
                OnPropertyChanged(nameof(ConvertPulsesToTranscients));
            }
        }
    }
}
