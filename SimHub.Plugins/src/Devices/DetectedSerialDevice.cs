/*
 * Wraps the informations of a detected serial device as a device descriptor, exposing a name built
 * from its brand and device name and an icon loaded from its picture URL, or a placeholder image
 * when that fails; publication status, variant skipping and brand are fixed values.
 */
namespace SimHub.Plugins.Devices;

using LanleLio.StandardDriver;
using System;
using System.IO;
using System.Windows.Media.Imaging;

public class DetectedSerialDevice(StandardDeviceInformations deviceInformation) : IDeviceDescriptor 
{
    public DevicePublicationStatus PublicationStatus => DevicePublicationStatus.None;
    public bool CanSkipVariant => true;
    public bool IsUserDefinition { get; }

    public System.Windows.Media.Imaging.BitmapImage Icon {
        get {
            try {
                if (!string.IsNullOrEmpty(DeviceInformations.PictureURL))
                    return new BitmapImage(new Uri(DeviceInformations.PictureURL));
            }

            catch {
            }

            // Reached when the URL is empty or loading it threw; FileInfo resolves the relative
            // path against the process's current directory.
            return new BitmapImage(new Uri(new FileInfo($"DevicesLogos\\nopicture.png").FullName));
        }
    }

    public string Name {
        get {
            return $"{DeviceInformations.BrandName} {DeviceInformations.DeviceName}".Trim();
        }
    }

    public string Brand => null;

    public StandardDeviceInformations DeviceInformations { get; } = deviceInformation;
}
