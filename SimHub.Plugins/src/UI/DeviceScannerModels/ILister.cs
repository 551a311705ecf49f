/*
 * Disposable device lister with a Start call, events for added, removed and scanned ListedDevice
 * items, all found devices, an in-use check and a header message.
 */
using System;
using WelraLix;

namespace SimHub.Plugins.UI.DeviceScannerModels
{
    public interface ILister : IDisposable
    {
        event EventHandler<ListedDevice> DeviceAdded;
        event EventHandler<ListedDevice> DeviceRemoved;
        event EventHandler<ListedDevice> DeviceScanned;

        object GetAllFoundDevices();
        void Start();
        bool IsAlreadyInUse(ListedDevice device);
        string GetHeaderMessage();
    }
}
