/*
 * Holds the user-editable configuration for a UDP motion output: the target address and port, ping
 * checks, data logging and a generic protocol definition. These are exposed as change-notifying
 * properties for the settings UI. Each setter returns early when the value is unchanged and
 * otherwise raises property-changed notifications, so bindings refresh only on real changes.
 * Changing the address or port also notifies PortDescription and LoggingName, which are computed
 * from them and not serialized. A change in the protocol definition makes the attached output
 * reapply its settings.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.IO.Ports;
using Simhub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Outputs.GenericUDPV2
{
    public class GenericUDPOutputSettingsV2 : ActuatorOrderingSettingsBase, IActuatorOrderingSettings, IPortInformation, ILoggableOutputSettings, INotifyPropertyChanged
    {
        /// <summary>
        /// Created with false passed in and never replaced, since the property has no setter; the
        /// constructor subscribes to its change event.
        /// </summary>
        public GenericProtocolDefinitionV2 GenericProtocolDefinition { get; } = new GenericProtocolDefinitionV2(false);

        private IPAddress ipAddress = IPAddress.Parse("127.0.0.1");
        private int portValue = 11000;
        private bool _lockSettings;
        private bool _CheckTargetUsingPing;
        private bool _KeepCheckingTargetUsingPing;
        private bool _enableDataLogging;
        private string _currentLoggingFile;

        /// <summary>
        /// Passes true and 10 to the base and builds an editable ordering with 10 slots and an
        /// empty role list, then wires both the ordering and protocol change events.
        /// </summary>
        public GenericUDPOutputSettingsV2()
            : base(true, 10)
        {
            var port = new SerialPort();
            ActuatorOrderingSettings = new ActuatorOrderingSettingsEditable(10, new List<ActuatorRole>(), this, true);
            ActuatorOrderingSettings.OrderingChanged += ActuatorOrderingSettings_OrderingChanged;
            GenericProtocolDefinition.OnDefinitionChanged += GenericProtocolDefinition_OnDefinitionChanged;
        }

        private void GenericProtocolDefinition_OnDefinitionChanged(object sender, EventArgs e)
        {
            // Output is null until these settings are attached to an output; in that case a
            // definition change is ignored.
            Output?.ApplySettings();
        }

        /// <summary>
        /// A cast rather than a stored field, so it returns null if ActuatorOrderingSettings holds
        /// another implementation; JsonIgnore keeps this view out of the saved settings.
        /// </summary>
        [JsonIgnore]
        public ActuatorOrderingSettingsEditable ActuatorOrderingSettingsEditable => ActuatorOrderingSettings as ActuatorOrderingSettingsEditable;

        public bool LockSettings
        {
            get
            {
                return _lockSettings;
            }
            set
            {
                if (_lockSettings == value)
                {
                    return;
                }

                _lockSettings = value;
                OnPropertyChangedAuto(nameof(LockSettings));
            }
        }

        /// <summary>
        /// IP Address for GenericUDP communication
        /// </summary>
        [JsonConverter(typeof(Plugins.IPAddressConverter))]
        public IPAddress TargetIPAddress
        {
            get => ipAddress;
            set
            {
                // object.Equals handles null on either side and compares addresses by value, so
                // assigning an equal IPAddress instance raises nothing.
                if (object.Equals(ipAddress, value))
                {
                    return;
                }

                ipAddress = value;
                // PortDescription and LoggingName are both computed from the address, so they are
                // notified along with it.
                OnPropertyChangedAuto(nameof(PortDescription));
                OnPropertyChangedAuto(nameof(LoggingName));
                OnPropertyChangedAuto(nameof(TargetIPAddress));
            }
        }

        public int TargetPort
        {
            get => portValue;
            set
            {
                if (portValue == value)
                {
                    return;
                }

                portValue = value;
                OnPropertyChangedAuto(nameof(PortDescription));
                OnPropertyChangedAuto(nameof(LoggingName));
                OnPropertyChangedAuto(nameof(TargetPort));
            }
        }

        /// <summary>
        /// Read by the output at start; when true, a single ping must succeed before the output is
        /// marked connected.
        /// </summary>
        public bool CheckTargetUsingPing
        {
            get => _CheckTargetUsingPing;
            set
            {
                if (_CheckTargetUsingPing == value)
                {
                    return;
                }

                _CheckTargetUsingPing = value;
                OnPropertyChangedAuto(nameof(CheckTargetUsingPing));
            }
        }

        /// <summary>
        /// Only takes effect when CheckTargetUsingPing is true and the first ping succeeds; the
        /// ping service then keeps running.
        /// </summary>
        public bool KeepCheckingTargetUsingPing
        {
            get => _KeepCheckingTargetUsingPing;
            set
            {
                if (_KeepCheckingTargetUsingPing == value)
                {
                    return;
                }

                _KeepCheckingTargetUsingPing = value;
                OnPropertyChangedAuto(nameof(KeepCheckingTargetUsingPing));
            }
        }

        /// <summary>
        /// Port description
        /// </summary>
        [JsonIgnore]
        public string PortDescription => string.Format("{0}:{1}", TargetIPAddress, TargetPort);

        /// <summary>
        /// Read at start; when true, the output wraps its UDP client in a logging client.
        /// </summary>
        public bool EnableDataLogging
        {
            get => _enableDataLogging;
            set
            {
                if (_enableDataLogging == value)
                {
                    return;
                }

                _enableDataLogging = value;
                OnPropertyChangedAuto(nameof(EnableDataLogging));
            }
        }

        /// <summary>
        /// Reset to null by the output on each start and later set to the file the logging client
        /// reports; it is not persisted.
        /// </summary>
        [JsonIgnore]
        public string CurrentLoggingFile
        {
            get { return _currentLoggingFile; }
            set
            {
                // Ordinal comparison, so only exact text differences raise a notification, and
                // null equals null.
                if (string.Equals(_currentLoggingFile, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currentLoggingFile = value;
                OnPropertyChangedAuto(nameof(CurrentLoggingFile));
            }
        }

        /// <summary>
        /// Local name for the Logging data
        /// </summary>
        [JsonIgnore]
        public string LoggingName => PortDescription;

    }
}
