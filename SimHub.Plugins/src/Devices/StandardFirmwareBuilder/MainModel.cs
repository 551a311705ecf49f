/*
 * View model for choosing a serial port: it holds the available port names, the selected name, and
 * a description object and display text derived from that selection. Setting SelectedSerialPort
 * recomputes the derived pair before announcing the selection itself. FirmwareUploader also calls
 * OnSelectedSerialPortChanged after refreshing the list.
 */
using PropertyChanged;
using SimHub.Plugins.Devices.StandardFirmwareBuilder;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TaltaZa.Serial;

namespace SimHub.Plugins.Devices.StandardFirmwareBuilder
{
    public class MainModel : INotifyPropertyChanged
    {
        private string[] serialPorts;

        public string[] SerialPorts
        {
            get { return serialPorts; }
            internal set
            {
                // Equals on arrays compares references, so assigning a freshly built array with
                // the same names still raises a change.
                if (Equals(serialPorts, value))
                {
                    return;
                }
                serialPorts = value;
                OnPropertyChanged(nameof(SerialPorts));
            }
        }

        private string selectedSerialPort;

        public string SelectedSerialPort
        {
            get { return selectedSerialPort; }
            set
            {
                // Ordinal comparison treats "COM3" and "com3" as different selections.
                if (string.Equals(selectedSerialPort, value, StringComparison.Ordinal))
                {
                    return;
                }
                selectedSerialPort = value;
                // Runs before the selection's own notification, so listeners reacting to
                // SelectedSerialPort already see matching description values.
                OnSelectedSerialPortChanged();
                OnPropertyChanged(nameof(SelectedSerialPort));
            }
        }

        private SerialPortDescription selectedSerialPortDescription;
        public SerialPortDescription SelectedSerialPortDescription
        {
            get { return selectedSerialPortDescription; }
            set
            {
                if (selectedSerialPortDescription == value)
                {
                    return;
                }
                selectedSerialPortDescription = value;
                OnPropertyChanged(nameof(SelectedSerialPortDescription));
            }
        }
        private string selectedSerialPortDescriptionText = " ";
        public string SelectedSerialPortDescriptionText
        {
            get { return selectedSerialPortDescriptionText; }
            set
            {
                if (string.Equals(selectedSerialPortDescriptionText, value, StringComparison.Ordinal))
                {
                    return;
                }
                selectedSerialPortDescriptionText = value;
                OnPropertyChanged(nameof(SelectedSerialPortDescriptionText));
            }
        }

        public void OnSelectedSerialPortChanged()
        {
            if (SelectedSerialPort == null)
            {
                SelectedSerialPortDescription = null;
                // Returns the text to its initial one-space value rather than null.
                SelectedSerialPortDescriptionText = " ";
            }
            else
            {
                SelectedSerialPortDescription = SerialPortDescriptionHelper.GetSerialPort(SelectedSerialPort, false);
                // When no description is found, the port name is used instead and both ids show
                // N/A, for example "COM5 : VID N/A, PID N/A".
                SelectedSerialPortDescriptionText = (SelectedSerialPortDescription?.Description ?? SelectedSerialPort)
                                       + $" : VID {(SelectedSerialPortDescription?.VID ?? "N/A")}, PID {(SelectedSerialPortDescription?.PID ?? "N/A")}";
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
