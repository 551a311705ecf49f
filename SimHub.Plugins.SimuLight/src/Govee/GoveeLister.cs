/*
 * Connects the shared scanning driver to the device scanner UI. Constructing a lister takes a
 * driver handle and subscribes to its update and loss events. Each update is reported as a scanned
 * device, and also as an added one when its description claims supportRazer; each loss is reported
 * as a removal. Dispose unsubscribes and releases the handle, which stops the driver once no other
 * handle remains.
 */
using Govee.Models;
using SimHub.Plugins.SimuLight.Govee;
using SimHub.Plugins.UI.DeviceScannerModels;
using System.Collections.Generic;
using System.Linq;

namespace Govee
{
    public class GoveeLister : ListerBase
    {
        public GoveeLister(IEnumerable<string> existingAddresses) : base(existingAddresses)
        {
            GoveeDriver = Govee.GoveeDriver.GetInstance();
            // Attached to DeviceUpdated, not DeviceDiscovered, so every known device is reported
            // again after each polling pass, about once a second.
            GoveeDriver.GoveeDriver.DeviceUpdated += GoveeDriver_DeviceDiscovered;
            GoveeDriver.GoveeDriver.DeviceLost += GoveeDriver_DeviceLost;
        }

        public override string GetHeaderMessage()
        {
            // Reading the catalogue here can block for up to three seconds if it is the first
            // fetch in the process.
            return "GOVEE reported lan control Razer compliant SKUs (Effective support might vary depending of the hardware and/or firmware revision) : \r\n" +
                    string.Join(", ", Descriptions.DescriptionProvider.GetSupportedSkus().Where(i=>i.supportRazer)
                    .Select(i=>i.sku)) +
                    "\r\n\r\n" +
                "Please make sure that : \r\n" +
                "- The GOVEE desktop application is not running to avoid conflicts\r\n" +
                "- LAN control is enabled from the mobile app\r\n" +
                "- Device firmware is up to date\r\n" +
                "- See https://desktop.govee.com/user-manual/faq for official troubleshooting tips";
        }

        private void GoveeDriver_DeviceLost(object sender, GoveeDevice e)
        {
            base.OnDeviceRemoved(ToListedDevice(e));
        }

        private void GoveeDriver_DeviceDiscovered(object sender, GoveeDevice e)
        {
            var device = ToListedDevice(e);
            base.OnDeviceScanned(device);
            if (e.DeviceDescription.supportRazer)
            {
                base.OnDeviceAdded(device);
            }
        }

        /// <summary>
        /// UniqueId is the device id from the scan reply, so a light keeps the same id in the list
        /// even if its IP changes.
        /// </summary>
        private static ListedDevice<GoveeDevice> ToListedDevice(GoveeDevice e)
        {
            ListedDevice<GoveeDevice> device = new ListedDevice<GoveeDevice>()
            {
                Device = e,
                Name = e.DeviceSignature.sku+ " " +e.DeviceDescription.name,
                Description = e.DeviceSignature.device+ " "+e.DeviceSignature.ip,
                UniqueId = e.DeviceSignature.device,
                UnknownSupport = e.UnkownSupport
            };
            return device;
        }

        public override void Dispose()
        {
            GoveeDriver.GoveeDriver.DeviceUpdated -= GoveeDriver_DeviceDiscovered;
            GoveeDriver.GoveeDriver.DeviceLost -= GoveeDriver_DeviceLost;
            GoveeDriver.Release();
        }

        public override object GetAllFoundDevices()
        {
            return GoveeDriver.GoveeDriver.GetKnownDevices();
        }
        /// <summary>
        /// Left empty because scanning already starts when the constructor obtains the driver
        /// handle.
        /// </summary>
        public override void Start()
        {
        }

        GoveeDriverInstance GoveeDriver;
    }
}
