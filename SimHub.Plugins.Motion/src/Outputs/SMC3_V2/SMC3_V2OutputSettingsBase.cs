/*
 * Shared settings for SMC3 V2 outputs. The actuator-ordering base receives true and the axis
 * count, and this class adds change-notifying options for reading controller settings at
 * connection, the refresh rate, a forced reset at connection and a motor PID override. Each setter
 * returns early when the value is unchanged, so notifications fire only on real changes.
 * Subclasses supply the serial ports and their description, and may supply manufacturer PID
 * defaults. RestoreManufacturerDefaults copies those defaults into the existing override object
 * and does nothing when a subclass leaves them null, as this base does. FilterSerialPort accepts
 * every port description.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Models;
using System.Collections.Generic;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.SMC3_V2
{
    public abstract class SMC3_V2OutputSettingsBase : ActuatorOrderingSettingsBase, IActuatorOrderingSettings, ISMC3_V2OutputSettings, IPortInformation, IMultipleSerialPortSettings
    {
        bool readControllerSettings;
        /// <summary>
        /// The refresh rate starts at 10 ms and has no range check, so zero or negative values are
        /// stored as given.
        /// </summary>
        int refreshRateMs = 10;
        bool forceResetAtConnection;
        bool enableMotorsParametersOverride;

        /// <summary>
        /// The wrappers are not serialized. Each subclass persists its port strings through
        /// ordinary properties instead.
        /// </summary>
        [JsonIgnore]
        public abstract IEnumerable<SerialPortWrapper> Ports { get; }

        public abstract string PortDescription { get; }

        /// <summary>
        /// Override the PID values for the motors
        /// </summary>
        public MotorsParameters MotorsParametersOverride { get; } = new MotorsParameters() { Kp = 130, Ki = 3, Kd = 4, Ks = 5 };
        public SMC3_V2OutputSettingsBase(int axiscount) : base(true, axiscount)
        {
        }

        /// <summary>
        /// With no argument the axis count is three, the same default SMC3_V2OutputSettings uses.
        /// </summary>
        public SMC3_V2OutputSettingsBase() : base(true, 3)
        {

        }

        /// <summary>
        ///  Read the settings from the controller when the connection is established
        /// </summary>
        public bool ReadControllerSettings
        {
            get => readControllerSettings;
            set
            {
                if (readControllerSettings == value)
                {
                    return;
                }

                readControllerSettings = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        ///  Refresh rate, in milliseconds
        /// </summary>
        public int RefreshRateMs
        {
            get => refreshRateMs;
            set
            {
                if (refreshRateMs == value)
                {
                    return;
                }

                refreshRateMs = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        ///  Forces a controller reset at connection time
        /// </summary>
        public bool ForceResetAtConnection
        {
            get => forceResetAtConnection;
            set
            {
                if (forceResetAtConnection == value)
                {
                    return;
                }

                forceResetAtConnection = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Every description passes, so no port is hidden from selection for these outputs.
        /// </summary>
        public bool FilterSerialPort(SerialPortDescription description)
        {
            return true;
        }

        /// <summary>
        /// MotorsParametersOverride is get-only, so defaults are copied into the same instance
        /// through CopyFrom rather than replacing it. The subclass getters build a new object on
        /// every read, so the null check and the copy each get their own instance, holding the same
        /// values. For H4P4 the override ends up with Kp 130, Ki 3, Kd 4 and Ks 5.
        /// </summary>
        internal void RestoreManufacturerDefaults()
        {
            if (DefaultMotorsParametersOverride != null)
            {
                MotorsParametersOverride.CopyFrom(DefaultMotorsParametersOverride);
            }
        }

        /// <summary>
        /// Enable the override of the PID values for the motors
        /// </summary>
        public bool EnableMotorsParametersOverride { 
            get => enableMotorsParametersOverride; 
            set {
                // Returning early avoids a redundant notification when the value is the same.
                if (enableMotorsParametersOverride == value) return;
                enableMotorsParametersOverride = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Null here means no manufacturer defaults, which makes RestoreManufacturerDefaults a
        /// no-op for this base and for any subclass that does not override it.
        /// </summary>
        [JsonIgnore]
        public virtual MotorsParameters DefaultMotorsParametersOverride { get { return null; } }
    }
}
