/*
 * Declares what a Bluetooth light proxy exposes: connection state, turning on and off, sending a
 * color, choosing white mode, and an exit color.
 */
using System.Windows.Media;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;

namespace SimHub.Bluetooth
{
    public interface IBluetoothLightDeviceProxy
    {
        bool Connected { get; }

        Color ExitColor { get; set; }
        void Dispose();
        void SendColor(Color color);
        void TurnOff();
        bool TurnOn();
        void SetMode(bool useWhite);
    }
}
