/*
 * Read-only display data for a device: icon, name and brand, plus flags for variant skipping and
 * user definitions, and the publication status.
 */
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SimHub.Plugins.Devices
{
    public interface IDeviceDescriptor
    {
        BitmapImage Icon { get; }
    
        string Name { get; }

        string Brand { get; }

        bool CanSkipVariant { get; }

        bool IsUserDefinition { get; }

        DevicePublicationStatus PublicationStatus { get; }
    }
}
