/*
 * Dialog that runs a device lister while it is open and lists the devices it reports. The
 * constructor subscribes to the lister's scanned, added and removed events and then starts it.
 * Each handler wraps its work in Dispatcher.Invoke, so changes to the bound model happen on the
 * dialog's thread whatever thread raises the event. Closing the dialog disposes the lister, and
 * SelectedDevice exposes the model's current selection.
 */
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using SimHub.Plugins.UI.DeviceScannerModels;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.SimuLight.UI
{
    /// <summary>
    /// Interaction logic for DeviceScanner.xaml
    /// </summary>
    public partial class DeviceScanner : SHDialogContentBase
    {
        public DeviceScanner(ILister lister)
        {
            InitializeComponent();
            // The header message is read from the lister once, at construction.
            Model = new DeviceScannerModel() { HeaderMessage = lister.GetHeaderMessage() };
            DataContext = Model;
            DeviceLister = lister;
            DeviceLister.DeviceScanned += LightLister_DeviceScanned;
            DeviceLister.DeviceAdded += LightLister_DeviceAdded;
            DeviceLister.DeviceRemoved += LightLister_DeviceRemoved;
            // Start runs only after all three handlers are attached, so no event raised as
            // scanning begins is missed.
            DeviceLister.Start();
            ShowOk = true;
            ShowCancel = true;
        }

        public ILister DeviceLister { get; }
        public DeviceScannerModel Model { get;  }
        public ListedDevice SelectedDevice
        {
            get =>  Model.SelectedDevice;
        }

        public override string Title
        {
            get
            {
                return "Scanning for supported devices";
            }
        }


        /// <summary>
        /// The lister's lifetime ends with the dialog.
        /// </summary>
        public override void Closed()
        {
            DeviceLister.Dispose();
        }

        private void copyScanToClipboard_Click(object sender, RoutedEventArgs e)
        {
            // Copies everything the lister reports as found, as indented JSON, to the clipboard.
            var stringToClipboard = Newtonsoft.Json.JsonConvert.SerializeObject(DeviceLister.GetAllFoundDevices(), Newtonsoft.Json.Formatting.Indented);
            Clipboard.SetText(stringToClipboard);
        }

        private void LightLister_DeviceAdded(object sender, ListedDevice e)
        {
            Dispatcher.Invoke(() =>
            {
                // In-use status is set before the duplicate check, so a repeated report still
                // refreshes it on the incoming object.
                e.AlreadyInUse = DeviceLister.IsAlreadyInUse(e);
                // Devices are matched by UniqueId; on a repeat, the entry already in the list
                // stays and the new object is not added.
                if (!Model.FoundDevices.Any(i => i.UniqueId == e.UniqueId))
                {
                    Model.FoundDevices.Add(e);
                }
            });
        }

        private void LightLister_DeviceRemoved(object sender, ListedDevice e)
        {
            Dispatcher.Invoke(() =>
            {
                // Drops every listed entry whose UniqueId matches the removed device.
                Model.FoundDevices.RemoveAll(i => i.UniqueId == e.UniqueId);
            });
        }

        private void LightLister_DeviceScanned(object sender, ListedDevice e)
        {
            Dispatcher.Invoke(() =>
            {
                // Only the latest scanned device is kept; each event overwrites the previous one.
                Model.LastScannedDevice = e;
            });
        }
    }
}
