/*
 * Runs a Bluetooth scan dialog: the constructor starts the supplied device lister, and the
 * lister's events feed a bindable model that the view shows. Every scanned device replaces the
 * last-scanned entry, while each added device is appended to an observable list on the UI thread.
 * Closing the dialog disposes the lister, a button copies all found devices to the clipboard as
 * indented JSON, and the user's pick is read back through SelectedDevice.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using SimHub.Bluetooth;
using Newtonsoft.Json;


namespace Simhub.Plugins.SimuLight.UI
{
    /// <summary>
    /// Interaction logic for BluetoothScanner.xaml
    /// </summary>
    public partial class BluetoothScanner : SimHub.Plugins.UI.SHDialogContentBase  
    {
        public BluetoothScanner(DeviceLister lister)
        {
            InitializeComponent();
            Model = new BluetoothScannerModel();
            this.DataContext = Model;
            LightLister = lister;
            // Handlers are attached before Start so events raised once scanning begins reach the
            // model.
            LightLister.DeviceScanned += LightLister_DeviceScanned;
            LightLister.DeviceAdded += LightLister_DeviceAdded;
            LightLister.Start();
            ShowOk = true;
            ShowCancel = true;

        }

        private void LightLister_DeviceScanned(object sender, BTDevice e)
        {
            // Only the latest scanned device is kept; each event overwrites the previous one.
            Model.LastScannedDevice = e;
        }

        public override void Closed()
        {            
            // The lister passed to the constructor is disposed here, so the dialog owns its
            // lifetime once constructed.
            LightLister.Dispose();
        }

        public override string Title { get
            {
                return "Scanning for supported devices";
            }
        }


        public BluetoothScannerModel Model { get; }

        public DeviceLister LightLister { get; }

        private void LightLister_DeviceAdded(object sender, BTDevice e)
        {
            // Invoke runs the add on the dialog's dispatcher thread, since a WPF-bound
            // ObservableCollection must be changed on the thread that owns it.
            this.Dispatcher.Invoke(() =>
            {                
                Model.FoundDevices.Add(e);
            });
        }

        private void copyScanToClipboard_Click(object sender, RoutedEventArgs e)
        {
            // Serializes the lister's own list of found devices, not the model's FoundDevices
            // collection.
            Clipboard.SetText(JsonConvert.SerializeObject(LightLister.GetAllFoundDevices(), Newtonsoft.Json.Formatting.Indented));
        }

        /// <summary>
        /// Returns the model value bound to the selection, which stays null until a device is
        /// picked.
        /// </summary>
        public BTDevice SelectedDevice
        {
            get
            {
                return Model.SelectedDevice;
            }
        }
    }

    public class BluetoothScannerModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region properties
        public ObservableCollection<BTDevice> FoundDevices { 
            get { return _FoundDevices; }
            set { 
                // Assigning a value equal to the current one by object.Equals returns early and
                // raises no PropertyChanged.
                if (object.Equals(FoundDevices, value)) return; 
                _FoundDevices = value; 
                OnPropertyChanged(nameof(FoundDevices));
 
            } 
        }

        public BTDevice LastScannedDevice { 
            get { return _LastScannedDevice; }
            set { 
                if (object.Equals(LastScannedDevice, value)) return; 
                _LastScannedDevice = value; 
                OnPropertyChanged(nameof(LastScannedDevice));
 
            } 
        }

        public BTDevice SelectedDevice { 
            get { return _SelectedDevice; }
            set { 
                if (object.Equals(SelectedDevice, value)) return; 
                _SelectedDevice = value; 
                OnPropertyChanged(nameof(SelectedDevice));
 
            } 
        }

        #endregion
        #region launch properties
        private ObservableCollection<BTDevice> _FoundDevices = new ObservableCollection<BTDevice>();
        private BTDevice _LastScannedDevice;

        private BTDevice _SelectedDevice;

        #endregion

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
