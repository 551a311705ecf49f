/*
 * Sends motor states through a driver that another component registered in the shared registry
 * under a key, rather than opening a device itself. Each call looks the driver up again, so it
 * follows registration and removal and does nothing while no driver is present. Serial number
 * selection has no effect here.
 */
using LanleLio;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    public class StandardProtocolSharedMotorsManager : IUSBGenericManagerSerial<MotorStates>
    {
        private readonly string sharedDriverKey;
        public StandardProtocolSharedMotorsManager(string sharedDriverKey)
        {
            this.sharedDriverKey = sharedDriverKey;
        }
        public void Close()
        {
            // Closing does not release the link, which belongs to whoever registered it; it only
            // sends a default MotorStates.
            Display(new MotorStates());
        }
        public void Display(MotorStates data)
        {
            // The force flag is always false on this path.
            StandardProtocolMotorsSharedDrivers.GetDriver(sharedDriverKey)?.SendMotors(data, false);
        }
        public void DisplayExtra()
        {
        }
        public void Dispose()
        {
            // Same as Close: a default MotorStates is sent instead of disposing the shared driver.
            Display(new MotorStates());
        }
        public LanleLio.Interfaces.IUSBDriver GetCurrentDriver()
        {
            return StandardProtocolMotorsSharedDrivers.GetDriver(sharedDriverKey);
        }
        public IEnumerable<string> GetSerialNumbers()
        {
            yield break;
        }
        public bool IsConnected()
        {
            // Reports false when no driver is registered under the key.
            return StandardProtocolMotorsSharedDrivers.GetDriver(sharedDriverKey)?.IsConnected ?? false;
        }
        public void SetSerialNumber(string sn)
        {
        }
    }
}
