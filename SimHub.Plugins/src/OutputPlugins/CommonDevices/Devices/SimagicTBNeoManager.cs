/*
 * Manager for the Simagic TB Neo haptic over serial. GetDriver opens the device for the requested
 * serial number, DisplayCore forwards motor states to it, and GetSerialNumbers lists candidates
 * for selection.
 */
namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    using System.Collections.Generic;

    using LanleLio;

    using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

    public class SimagicTBNeoManager : USBGenericManagerSerial<SimagicHaptic, MotorStates>
    {
        public override SimagicHaptic GetDriver()
        {
            return SimagicHaptic.GetTBNeo(serialNumber: requestedSerialNumber);
        }

        protected override bool DisplayCore(SimagicHaptic device, MotorStates data, bool force)
        {
            return device.Motors(data, force);
        }

        public override IEnumerable<string> GetSerialNumbers()
        {
            // A single request with values 13936 and 2567 drives the lookup. The TBRS manager uses
            // the same first value with 2564.
            return SerialNumbersStore.GetKnownSerialNumbers(new TaltaZa.Serial.SerialPortRequest(13936, 2567));
        }
    }
}
