/*
 * Holds the CAN actuator output's user settings as change-notifying properties and turns them into
 * the effective motion, homing and belt values. Each setter returns early when the value is
 * unchanged, so OnPropertyChanged fires only on real edits. Three toggles
 * (AdvancedMotionSpeedSettings, AdvancedHomingSettings and UseAdvancedBeltSettings) decide whether
 * the Get methods return the user's advanced values or the built-in defaults. The advanced values
 * are kept either way, so switching a toggle off and on again restores them. Changing SerialPort
 * also tells the attached output that its reserved serial ports changed.
 */
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using System;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.PTActuatorsCAN
{
    public class PTActuatorsCANOutputSettings : ActuatorOrderingSettingsBase, IActuatorOrderingSettings, IPortInformation, ISerialPortSettings
    {
        // Default values are established here to keep code clean and avoid magic numbers in getters.
        private const int DefaultHomingVelocityMax = 1000;
        /// <summary>
        /// The homing and belt defaults also seed the advanced properties in the constructor, while
        /// the three motion defaults match the 10000 field initializers below.
        /// </summary>
        private const int DefaultHomingLowVelocityMax = 6000;
        private const int DefaultHomingAcceleration = 3000;
        private const int DefaultMotionVelocity = 10000;
        private const int DefaultMotionAcceleration = 10000;
        private const int DefaultMotionDeceleration = 10000;
        private const int DefaultBeltVelocity = 2000;

        private string serialPort;
        private bool enableLogfile;
        private bool enableLEDsTelemetryOutput;
        private bool advancedMotionSpeedSettings;
        private int advancedHomingVelocityMax;
        private int advancedMotionVelocity = 10000;
        private int advancedMotionAcceleration = 10000;
        private int advancedMotionDeceleration = 10000;
        private int advancedHomingLowVelocityMax;
        private int advancedHomingAcceleration;
        private int refreshIntervalMs = 5;
        private bool useAdvancedBeltSettings = false;
        private int advancedBeltVelocity;
        private bool useSDK;

        /// <summary>
        /// Copies the homing and belt defaults into the advanced properties, so turning on
        /// AdvancedHomingSettings or UseAdvancedBeltSettings first yields the same numbers the
        /// defaults gave.
        /// </summary>
        public PTActuatorsCANOutputSettings() : base(false, 15)
        {
            AdvancedHomingVelocityMax = DefaultHomingVelocityMax;
            AdvancedHomingLowVelocityMax = DefaultHomingLowVelocityMax;
            AdvancedHomingAcceleration = DefaultHomingAcceleration;
            AdvancedBeltVelocity = DefaultBeltVelocity;
        }

        public string SerialPort
        {
            get => serialPort;

            set
            {
                // The comparison is ordinal, so a port name differing only in letter case counts
                // as a change; null to null is equal and returns early.
                if (string.Equals(serialPort, value, StringComparison.Ordinal))
                    return;

                serialPort = value;
                // PortDescription has no setter and is computed from SerialPort, so its binding
                // must be told separately; the reserved-ports notice goes out before SerialPort's
                // own change notification.
                OnPropertyChanged(nameof(PortDescription));
                OnSerialPortChanged();
                OnPropertyChanged(nameof(SerialPort));
            }
        }

        /// <summary>
        /// Does nothing while no Output is attached; otherwise asks that output to raise its
        /// reserved-serial-ports change.
        /// </summary>
        public void OnSerialPortChanged()
            => Output?.RaiseReservedSerialPortsChanged();

        public bool EnableLogfile
        {
            get => enableLogfile;

            set
            {
                if (enableLogfile == value)
                    return;

                enableLogfile = value;
                OnPropertyChanged(nameof(EnableLogfile));
            }
        }

        /// <summary>
        /// Derived from SerialPort, so it is left out of JSON; it shows "Unset" while no port is
        /// chosen.
        /// </summary>
        [JsonIgnore]
        public string PortDescription => SerialPort ?? "Unset";

        public bool EnableLEDsTelemetryOutput
        {
            get => enableLEDsTelemetryOutput;

            set
            {
                if (enableLEDsTelemetryOutput == value)
                    return;

                enableLEDsTelemetryOutput = value;
                OnPropertyChanged(nameof(EnableLEDsTelemetryOutput));
            }
        }

        /// <summary>
        /// Returns true for any description, so no port is filtered out of the choice.
        /// </summary>
        public bool FilterSerialPort(SerialPortDescription description)
        {
            return true;
        }

        /// <summary>
        /// Starts at 4000 and, like the other numeric settings, is stored without a range check.
        /// </summary>
        private int parkDuration = 4000;

        public int ParkDuration
        {
            get => parkDuration;
            set
            {
                if (parkDuration == value) return;
                parkDuration = value;
                OnPropertyChanged(nameof(ParkDuration));
            }
        }

        // Generalized motion settings
        public int AdvancedMotionVelocity
        {
            get => advancedMotionVelocity;
            set
            {
                if (advancedMotionVelocity == value) return;
                advancedMotionVelocity = value;
                OnPropertyChanged(nameof(AdvancedMotionVelocity));
            }
        }

        public int AdvancedMotionAcceleration
        {
            get => advancedMotionAcceleration;
            set
            {
                if (advancedMotionAcceleration == value) return;
                advancedMotionAcceleration = value;
                OnPropertyChanged(nameof(AdvancedMotionAcceleration));
            }
        }

        public int AdvancedMotionDeceleration
        {
            get => advancedMotionDeceleration;
            set
            {
                if (advancedMotionDeceleration == value) return;
                advancedMotionDeceleration = value;
                OnPropertyChanged(nameof(AdvancedMotionDeceleration));
            }
        }

        public bool AdvancedMotionSpeedSettings
        {
            get => advancedMotionSpeedSettings;
            set
            {
                if (advancedMotionSpeedSettings == value) return;
                advancedMotionSpeedSettings = value;
                OnPropertyChanged(nameof(AdvancedMotionSpeedSettings));
            }
        }

        /// <summary>
        /// Example: with AdvancedMotionSpeedSettings false, GetMotionVelocity returns 10000
        /// whatever AdvancedMotionVelocity holds; with the toggle true and AdvancedMotionVelocity
        /// at 8000, it returns 8000.
        /// </summary>
        public int GetMotionVelocity() => AdvancedMotionSpeedSettings ? AdvancedMotionVelocity : DefaultMotionVelocity;
        public int GetMotionAcceleration() => AdvancedMotionSpeedSettings ? AdvancedMotionAcceleration : DefaultMotionAcceleration;
        public int GetMotionDeceleration() => AdvancedMotionSpeedSettings ? AdvancedMotionDeceleration : DefaultMotionDeceleration;

        // Homing configurations
        public int AdvancedHomingVelocityMax
        {
            get => advancedHomingVelocityMax;
            set
            {
                if (advancedHomingVelocityMax == value) return;
                advancedHomingVelocityMax = value;
                OnPropertyChanged(nameof(AdvancedHomingVelocityMax));
            }
        }

        public int AdvancedHomingLowVelocityMax
        {
            get => advancedHomingLowVelocityMax;
            set
            {
                if (advancedHomingLowVelocityMax == value) return;
                advancedHomingLowVelocityMax = value;
                OnPropertyChanged(nameof(AdvancedHomingLowVelocityMax));
            }
        }

        public int AdvancedHomingAcceleration
        {
            get => advancedHomingAcceleration;
            set
            {
                if (advancedHomingAcceleration == value) return;
                advancedHomingAcceleration = value;
                OnPropertyChanged(nameof(AdvancedHomingAcceleration));
            }
        }

        private bool advancedHomingSettings;

        public bool AdvancedHomingSettings
        {
            get => advancedHomingSettings;
            set
            {
                if (advancedHomingSettings == value) return;
                advancedHomingSettings = value;
                OnPropertyChanged(nameof(AdvancedHomingSettings));
            }
        }

        /// <summary>
        /// Example: with AdvancedHomingSettings false and AdvancedHomingVelocityMax at 2500 this
        /// returns 1000, and once the toggle is true it returns 2500; the low-velocity and
        /// acceleration defaults are 6000 and 3000.
        /// </summary>
        public int GetHomingVelocityMax()
            => AdvancedHomingSettings ? AdvancedHomingVelocityMax : DefaultHomingVelocityMax;

        public int GetHomingAcceleration()
            => AdvancedHomingSettings ? AdvancedHomingAcceleration : DefaultHomingAcceleration;

        public int GetHomingLowVelocityMax()
            => AdvancedHomingSettings ? AdvancedHomingLowVelocityMax : DefaultHomingLowVelocityMax;

        /// <summary>
        /// Starts at 5; zero or negative values are stored as given, since no check is made here.
        /// </summary>
        public int RefreshIntervalMs
        {
            get => refreshIntervalMs;
            set
            {
                if (refreshIntervalMs == value) return;
                refreshIntervalMs = value;
                OnPropertyChanged(nameof(RefreshIntervalMs));
            }
        }

        public bool UseAdvancedBeltSettings
        {
            get => useAdvancedBeltSettings;
            set
            {
                if (useAdvancedBeltSettings == value) return;
                useAdvancedBeltSettings = value;
                OnPropertyChanged(nameof(UseAdvancedBeltSettings));
            }
        }

        /// <summary>
        /// Returns 2000 while UseAdvancedBeltSettings is false, which is its initial state.
        /// </summary>
        public int GetBeltVelocityMax()
            => UseAdvancedBeltSettings ? AdvancedBeltVelocity : DefaultBeltVelocity;

        public int AdvancedBeltVelocity
        {
            get => advancedBeltVelocity;
            set
            {
                if (advancedBeltVelocity == value) return;
                advancedBeltVelocity = value;
                OnPropertyChanged(nameof(AdvancedBeltVelocity));
            }
        }

        public bool UseSDK
        {
            get => useSDK;
            set
            {
                if (useSDK == value) return;
                useSDK = value;
                OnPropertyChanged(nameof(UseSDK));
            }
        }
    }
}
