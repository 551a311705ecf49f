/*
 * Drives motor outputs on a serial device of the shared protocol. It opens the device through the
 * driver lookup, filtered by a VID/PID pair and, when set, the requested serial number. The
 * generic serial base class decides when to obtain a driver and when to send; this class supplies
 * the lookup, the send and the list of known serial numbers.
 */
using LanleLio;
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Collections.Generic;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    public class StandardProtocolMotorsManager : USBGenericManagerSerial<StandardProtocolDriver, MotorStates>
    {
        private readonly int vid;
        private readonly int pid;
        /// <summary>
        /// The parameterless constructor falls back to a fixed VID/PID pair.
        /// </summary>
        public StandardProtocolMotorsManager() : this(0x8887, 0x8810)
        {
        }
        public StandardProtocolMotorsManager(int vid, int pid)
        {
            this.vid = vid;
            this.pid = pid;
        }
        public override StandardProtocolDriver GetDriver()
        {
            // The result is cast with as, so a device of another driver type comes back as null.
            return StandardProtocolDriver.GetDevice(new NeutralLedsMapper(), requestedSerialNumber, new[] { new SerialPortRequest(vid, pid) }) as StandardProtocolDriver;
        }
        protected override bool DisplayCore(StandardProtocolDriver device, MotorStates data, bool force)
        {
            return device.SendMotors(data, force);
        }
        public override IEnumerable<string> GetSerialNumbers()
        {
            // Lazy: the store is only queried when the sequence is enumerated, and each
            // enumeration queries it again.
            foreach (var serialNumber in SerialNumbersStore.GetKnownSerialNumbers(new SerialPortRequest(vid, pid)))
            {
                yield return serialNumber;
            }
        }
    }
}
