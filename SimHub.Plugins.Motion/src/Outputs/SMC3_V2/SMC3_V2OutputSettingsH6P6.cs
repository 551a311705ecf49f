/*
 * Six-actuator hexapod settings for two controllers. It derives from the shared base rather than
 * the single-port settings, so it has no data logging or LoggingName. Ports yields a left wrapper
 * and then a right wrapper. Each port setter raises a change for PortDescription, calls
 * RaiseReservedSerialPortsChanged on Output when Output is set, and then notifies for its own
 * property. LoadDefaultSettings maps slots 0 to 2 to front, middle and rear on the left, and slots
 * 3 to 5 to the same on the right. It sets a range limit of 95 on every slot, and the manufacturer
 * PID defaults are Kp 130, Ki 3, Kd 4 and Ks 5.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using SimHub.Plugins.Motion.Models;
using TaltaZa.Serial;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;

namespace SimHub.Plugins.Motion.Outputs.SMC3_V2
{
    public class SMC3_V2OutputSettingsH6P6: SMC3_V2OutputSettingsBase
    {
        string serialPortL;
        string serialPortR;
        [JsonIgnore]
        public override MotorsParameters DefaultMotorsParametersOverride
        {
            get
            {
                return new MotorsParameters() { Kp = 130, Ki = 3, Kd = 4, Ks = 5 };
            }
        }
        /// <summary>
        /// Passing 6 sizes the ordering for six actuators, which the index writes up to 5 in
        /// LoadDefaultSettings depend on.
        /// </summary>
        public SMC3_V2OutputSettingsH6P6() : base(6)
        {
        }

        /// <summary>
        /// ReverseDirection alternates by index, true on even slots (0, 2, 4) and false on odd
        /// ones, so the left front and rear are reversed while the right middle is reversed. All
        /// six slots get a RangeLimit of 95.
        /// </summary>
        public override void LoadDefaultSettings()
        {
            ActuatorOrderingSettings.CurrentRoles[0].Role = ActuatorRole.SixDOFsHexapodFrontLeft;
            ActuatorOrderingSettings.CurrentRoles[0].ReverseDirection = true;
            ActuatorOrderingSettings.CurrentRoles[0].RangeLimit = 95;

            ActuatorOrderingSettings.CurrentRoles[1].Role = ActuatorRole.SixDOFsHexapodMiddleLeft;
            ActuatorOrderingSettings.CurrentRoles[1].ReverseDirection = false;
            ActuatorOrderingSettings.CurrentRoles[1].RangeLimit = 95;

            ActuatorOrderingSettings.CurrentRoles[2].Role = ActuatorRole.SixDOFsHexapodRearLeft;
            ActuatorOrderingSettings.CurrentRoles[2].ReverseDirection = true;
            ActuatorOrderingSettings.CurrentRoles[2].RangeLimit = 95;

            ActuatorOrderingSettings.CurrentRoles[3].Role = ActuatorRole.SixDOFsHexapodFrontRight;
            ActuatorOrderingSettings.CurrentRoles[3].ReverseDirection = false;
            ActuatorOrderingSettings.CurrentRoles[3].RangeLimit = 95;

            ActuatorOrderingSettings.CurrentRoles[4].Role = ActuatorRole.SixDOFsHexapodMiddleRight;
            ActuatorOrderingSettings.CurrentRoles[4].ReverseDirection = true;
            ActuatorOrderingSettings.CurrentRoles[4].RangeLimit = 95;

            ActuatorOrderingSettings.CurrentRoles[5].Role = ActuatorRole.SixDOFsHexapodRearRight;
            ActuatorOrderingSettings.CurrentRoles[5].ReverseDirection = false;
            ActuatorOrderingSettings.CurrentRoles[5].RangeLimit = 95;

            ActuatorOrderingSettings.ConfigurationDone = true;
            ActuatorOrderingSettings.AllowAutoAssign = false;
        }

        /// <summary>
        /// Order matters to consumers that enumerate the ports: left is yielded first, then right.
        /// Each wrapper reads and writes through the matching property, so its change notifications
        /// still fire.
        /// </summary>
        [JsonIgnore]
        public override IEnumerable<SerialPortWrapper> Ports
        {
            get
            {                
                yield return new SerialPortWrapper(() => SerialPortL, (v) => SerialPortL = v, "SerialPortL", "Left serial port", this);
                yield return new SerialPortWrapper(() => SerialPortR, (v) => SerialPortR = v, "SerialPortR", "Right serial port", this);
            }
        }

        /// <summary>
        /// Unlike the single-port setter, this one raises no LoggingName change, because this class
        /// has no such property.
        /// </summary>
        public string SerialPortL
        {
            get => serialPortL;
            set
            {
                if (string.Equals(serialPortL, value, StringComparison.Ordinal))
                {
                    return;
                }

                serialPortL = value;
                RaisePropertyChanged(nameof(PortDescription));
                OnSerialPortChanged();
                RaisePropertyChanged();                
            }
        }

        public string SerialPortR
        {
            get => serialPortR;
            set
            {
                if (string.Equals(serialPortR, value, StringComparison.Ordinal))
                {
                    return;
                }

                serialPortR = value;
                RaisePropertyChanged(nameof(PortDescription));
                OnSerialPortChanged();
                RaisePropertyChanged();                
            }
        }

        /// <summary>
        /// Both port setters call this, so changing either port refreshes the reserved ports once.
        /// </summary>
        public void OnSerialPortChanged()
        {
            Output?.RaiseReservedSerialPortsChanged();
        }

        /// <summary>
        /// Each side falls back to "Unset" on its own; with only the left port set to COM5 this
        /// reads "Left COM5, Right Unset".
        /// </summary>
        [JsonIgnore]
        public override string PortDescription => $"Left {SerialPortL ?? "Unset"}, Right {SerialPortR ?? "Unset"}";
    }
}
