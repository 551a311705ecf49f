/*
 * Dialog content that runs a Bluetooth device lister while it is open and disposes the lister when
 * the dialog closes. It mirrors scanned and added devices into a bindable model. The handlers are
 * subscribed before Start so that events raised from the start are caught. The caller reads the
 * chosen device through SelectedDevice, and the scan results can be copied to the clipboard as
 * indented JSON.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Newtonsoft.Json;
using Simhub.Plugins.SimuLight.Devices.Core.Adapters;
using SimHub.Bluetooth;
using SimHub.Plugins.UI;

namespace Simhub.Plugins.SimuLight.UI
{
    public partial class BluetoothScanner : SHDialogContentBase
    {
        public BluetoothScanner()
        {
            InitializeComponent();
            Model = new BluetoothScannerModel();
            DataContext = Model;
            LightLister = new DeviceLister();
            LightLister.DeviceScanned += LightLister_DeviceScanned;
            LightLister.DeviceAdded += LightLister_DeviceAdded;
            LightLister.Start();
            ShowOk = true;
            ShowCancel = true;
        }
        
        
        private void LightLister_DeviceScanned(object sender, BTDevice e)
        {
            // This is set without the dispatcher because WPF bindings marshal scalar
            // property-change notifications, unlike the collection changes below.
            Model.LastScannedDevice = e;
        }

        public override void Closed()
        {
            // Releases the lister created in the constructor. Nothing restarts it, so each dialog
            // instance scans with its own lister.
            LightLister.Dispose();
        }

        public override string Title => "Scanning for supported devices";
        public BluetoothScannerModel Model { get; }

        public DeviceLister LightLister { get; }

        private void LightLister_DeviceAdded(object sender, BTDevice e)
        {
            //Prevent the cross-thread invocation exception
            Dispatcher.Invoke(() => { Model.FoundDevices.Add(e); });
        }

        private void copyScanToClipboard_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(JsonConvert.SerializeObject(LightLister.GetAllFoundDevices(), Formatting.Indented));
        }

        /// <summary>
        /// The caller reads this after the dialog closes. It is null until something sets
        /// Model.SelectedDevice.
        /// </summary>
        public BTDevice SelectedDevice => Model.SelectedDevice;
    }

    /// <summary>
    /// Binding source for the dialog. Each setter ignores equal values and raises PropertyChanged
    /// with the property name only on a real change.
    /// </summary>
    public class BluetoothScannerModel : INotifyPropertyChanged
    {
        private ObservableCollection<BTDevice> _foundDevices = new ObservableCollection<BTDevice>();

        public ObservableCollection<BTDevice> FoundDevices
        {
            get => _foundDevices;
            set
            {
                // Replacing the whole collection notifies bindings, but the dialog only adds to
                // the existing instance.
                if (Equals(FoundDevices, value))
                    return;
                _foundDevices = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FoundDevices)));
            }
        }

        private BTDevice _lastScannedDevice;

        public BTDevice LastScannedDevice
        {
            get => _lastScannedDevice;
            set
            {
                if (Equals(_lastScannedDevice, value))
                    return;
                _lastScannedDevice = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LastScannedDevice)));
            }
        }

        private BTDevice _selectedDevice;

        public BTDevice SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                if (Equals(_selectedDevice, value))
                    return;
                _selectedDevice = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedDevice)));
            }
        }
        

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
