/*
 * A view model with change notification for serial port selection and a version string. Every
 * setter returns early on an unchanged value, so PropertyChanged fires only on real changes.
 * Setting SelectedSerialPort first refreshes the port description and its tooltip text through
 * OnSelectedSerialPortChanged, then announces the port change.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NCalc.Domain;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI
{
    public class MainModel : INotifyPropertyChanged
    {
    // Property SerialPorts
        private string[] _serialPorts;
        public string[] SerialPorts
        {
            get => _serialPorts;
            internal set
            {
                // object.Equals compares arrays by reference, so a new array with the same
                // contents still raises the notification.
                if (object.Equals(_serialPorts, value)) return;
                _serialPorts = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SerialPorts)));
            }
        }

    // Property SelectedSerialPort
        private string _selectedSerialPort;
        public string SelectedSerialPort
        {
            get => _selectedSerialPort;
            set
            {
                if (string.Equals(_selectedSerialPort, value, StringComparison.Ordinal)) return;
				_selectedSerialPort = value;
                // The description properties are updated before the port change is announced, so
                // handlers reacting to SelectedSerialPort already see a matching description.
                OnSelectedSerialPortChanged();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedSerialPort)));
            }
        }
    // Property SelectedSerialPortDescription
        private SerialPortDescription _selectedSerialPortDescription;
        public SerialPortDescription SelectedSerialPortDescription
        {
            get => _selectedSerialPortDescription;
            set
            {
                if (_selectedSerialPortDescription == value) return;
                _selectedSerialPortDescription = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedSerialPortDescription)));
            }
        }
		
	
        /// <summary>
        /// A single space rather than null or empty; it is also restored when the selection is
        /// cleared.
        /// </summary>
        private string _selectedSerialPortDescriptionText = " "; // Must not be null for proper ToolTip behavior
        public string SelectedSerialPortDescriptionText
        {
            get => _selectedSerialPortDescriptionText;
            set
            {
                if (string.Equals(_selectedSerialPortDescriptionText, value, StringComparison.Ordinal)) return;
                _selectedSerialPortDescriptionText = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedSerialPortDescriptionText)));
            }
        }
	

        /// <summary>
        /// A null port clears both description properties; otherwise the description is looked up
        /// and formatted into the tooltip text.
        /// </summary>
        public void OnSelectedSerialPortChanged()
        {
            if (SelectedSerialPort == null)
            {
                SelectedSerialPortDescription = null;
                SelectedSerialPortDescriptionText = " ";
                return;
            }

            SelectedSerialPortDescription = SerialPortDescriptionHelper.GetSerialPort(SelectedSerialPort, allowNoDescriptionPorts: false);
            // Missing fields fall back to the port name and "N/A"; for example, a failed lookup of
            // COM3 gives "COM3 : VID N/A, PID N/A".
            SelectedSerialPortDescriptionText = (SelectedSerialPortDescription?.Description ?? SelectedSerialPort) + " : VID " + (SelectedSerialPortDescription?.VID ?? "N/A") + ", PID " + (SelectedSerialPortDescription?.PID ?? "N/A");
            // " Bridge" is appended only when both the iVID and iPID values match those checked
            // here.
            if (SelectedSerialPortDescription?.iVID == 0x8888)
            {
                if (SelectedSerialPortDescription?.iPID == 0x9768)
                {
                    SelectedSerialPortDescriptionText += " Bridge";
                }
            }
        }
	



    // Property NewVersion
        private string _newVersion;
        public string NewVersion
        {
            get => _newVersion;
            internal set
            {
                if (string.Equals(_newVersion, value, StringComparison.Ordinal)) return;
				_newVersion = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NewVersion)));
            }
        }

	
    // Event PropertyChanged
        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the delegate to a local keeps the null check and the invoke on the same
        /// instance, even if a subscriber detaches in between.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, eventArgs);
        }
    }
}
