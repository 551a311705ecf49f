/*
 * Extends the default haptic settings, which hold SimNet pedal settings, with an LED count and an
 * LED power flag. Both values are serialized with the device settings. The SimNet motors provider
 * reads and writes them when the device connects and sends them back on each update.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using System.Windows.Media.Effects;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices
{
    public class SimNetHapticSettings: DefaultHapticsSettings<SimNetPedalsSettings>
    {
        /// <summary>
        /// Starts at 10 until a connected device reports its own count.
        /// </summary>
        int _LedsCount = 10;

        public int LedsCount
        {
            get
            {
                return _LedsCount;
            }
            set
            {
                if (_LedsCount == value)
                {
                    return;
                }

                _LedsCount = value;
                OnPropertyChanged(nameof(LedsCount));
            }
        }
        /// <summary>
        /// LEDs start as powered until the device reports otherwise on connect.
        /// </summary>
        private bool _LedsPowered = true;

        public bool LedsPowered
        {
            get
            {
                return _LedsPowered;
            }
            set
            {
                if (_LedsPowered == value)
                {
                    return;
                }

                _LedsPowered = value;
                OnPropertyChanged(nameof(LedsPowered));
            }
        }
    }
}
