/*
 * Adapts a StandardDeviceInformations record to IDeviceDescriptor by taking the display name and
 * icon from its fields. The brand is null, the publication status is None and variant selection
 * can be skipped.
 */
using System;
using System.IO;
using LanleLio.StandardDriver;
using SimHub.Plugins.Devices;
using SimHub.Plugins.Devices.Bluetooth;

namespace SimHub.Plugins.Devices.UI
{
    public class DetectedSerialDevice : IDeviceDescriptor
    {
        public DetectedSerialDevice(StandardDeviceInformations deviceInformation)
        {
            this.DeviceInformations = deviceInformation;
        }

        public System.Windows.Media.Imaging.BitmapImage Icon
        {
            get
            {
                // An exception while building the image from PictureURL, such as a malformed URI,
                // is swallowed and falls through to the placeholder file, whose path is resolved
                // against the current directory.
                try
                {
                    if (!string.IsNullOrEmpty(this.DeviceInformations.PictureURL))
                        return new System.Windows.Media.Imaging.BitmapImage(new Uri(this.DeviceInformations.PictureURL));
                }
                catch
                {
                }

                return new System.Windows.Media.Imaging.BitmapImage(new Uri(new FileInfo(@"DevicesLogos\nopicture.png").FullName));
            }
        }

        /// <summary>
        /// Trim removes the separator when one part is empty: brand "" and name "Wheel" give
        /// "Wheel".
        /// </summary>
        public string Name => (this.DeviceInformations.BrandName + " " + this.DeviceInformations.DeviceName).Trim();

        public string Brand => null;
        public DevicePublicationStatus PublicationStatus => DevicePublicationStatus.None;

        public bool CanSkipVariant => true;

        public StandardDeviceInformations DeviceInformations { get; }

        public bool IsUserDefinition { get; }

    }
}
