/*
 * View model for the diagnostic window. PropertyChanged weaves change notification into the
 * setters, and each setter returns early when the value is unchanged. Changing SelectedSerialPort
 * triggers OnSelectedSerialPortChanged. That method clears previously read device information and
 * rebuilds the port description and its display text. DiagnosticWindow also calls it directly
 * after refreshing the port list.
 */
using LanleLio.StandardDriver;
using PropertyChanged;
using System;
using TaltaZa.Serial;

namespace SimHub.Plugins.Devices.StandardFirmwareBuilder.Diagnostic
{
    [AddINotifyPropertyChangedInterface]
    internal class MainModel
    {
        private string[] _serialPorts;
        public string[] SerialPorts
        {
            get => _serialPorts;
            internal set
            {
                // Equals on arrays compares references, so any newly fetched array counts as a
                // change even when it lists the same ports.
                if (Equals(_serialPorts, value)) return;
                _serialPorts = value;
            }
        }

        private string _selectedSerialPort;
        public string SelectedSerialPort
        {
            get => _selectedSerialPort;
            set
            {
                // Ordinal comparison means a port name that differs only in case counts as a
                // different port and triggers a refresh.
                if (string.Equals(_selectedSerialPort, value, StringComparison.Ordinal)) return;
                _selectedSerialPort = value;
                OnSelectedSerialPortChanged();
            }
        }

        private SerialPortDescription _selectedSerialPortDescription;
        public SerialPortDescription SelectedSerialPortDescription
        {
            get => _selectedSerialPortDescription;
            set
            {
                if (_selectedSerialPortDescription == value) return;
                _selectedSerialPortDescription = value;
            }
        }

        private string _selectedSerialPortDescriptionText = " ";
        public string SelectedSerialPortDescriptionText
        {
            get => _selectedSerialPortDescriptionText;
            set
            {
                if (string.Equals(_selectedSerialPortDescriptionText, value, StringComparison.Ordinal)) return;
                _selectedSerialPortDescriptionText = value;
            }
        }
        
        private StandardDeviceInformations _deviceInformations;
        public StandardDeviceInformations DeviceInformations
        {
            get => _deviceInformations;
            internal set
            {
                if (Equals(_deviceInformations, value)) return;
                _deviceInformations = value;
            }
        }

        /// <summary>
        /// Device information always belongs to the previously selected port, so it is cleared
        /// first. With no selection the text goes back to a single space, its initial value. When
        /// no description is found, the port name and "N/A" are used, for example "COM3 : VID N/A,
        /// PID N/A".
        /// </summary>
        public void OnSelectedSerialPortChanged()
        {
            DeviceInformations = null;
            if (SelectedSerialPort == null)
            {
                SelectedSerialPortDescription = null;
                SelectedSerialPortDescriptionText = " ";
                return;
            }

            SelectedSerialPortDescription = SerialPortDescriptionHelper.GetSerialPort(SelectedSerialPort);
            SelectedSerialPortDescriptionText = (SelectedSerialPortDescription?.Description ?? SelectedSerialPort) + " : VID " + (SelectedSerialPortDescription?.VID ?? "N/A") + ", PID " + (SelectedSerialPortDescription?.PID ?? "N/A");
        }
    }
}
