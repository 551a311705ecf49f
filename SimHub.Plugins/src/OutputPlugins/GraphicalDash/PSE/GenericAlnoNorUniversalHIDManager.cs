/*
 * Builds an AlnoNorUniversalHID driver for whatever device is named at construction. GetDevice
 * receives the stored ids, the optional controller ids, the physical mapper and the serial number
 * chosen through the base class.
 */
using System;
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    //these wheels leds are mapped directly to simhub

    public class GenericAlnoNorUniversalHIDManager : LedsGenericManagerWithSerialNumber<AlnoNorUniversalHID>
    {
        private readonly int vid;
        private readonly int pid;
        private readonly int? controllerVid;
        private readonly int? controllerPid;

        public GenericAlnoNorUniversalHIDManager() : base(0, 0)
        {
            // The parameterless constructor exists but always throws, so instances have to come
            // from the five-argument constructor.
            throw new InvalidOperationException("Use the constructor with vid/pid/mapper");
        }
        public GenericAlnoNorUniversalHIDManager(int vid, int pid, int? controllerVid, int? controllerPid, IPhysicalMapper physicalMapper) : base(vid, pid)
        {
            this.vid = vid;
            this.pid = pid;
            this.controllerVid = controllerVid;
            this.controllerPid = controllerPid;
            PhysicalMapper = physicalMapper;
        }

        public IPhysicalMapper PhysicalMapper { get; }
        public override AlnoNorUniversalHID GetDriver()
        {
            // Null controller ids are passed through unchanged.
            return (AlnoNorUniversalHID)AlnoNorUniversalHID.GetDevice(PhysicalMapper, pid, RequestedSerialNumber, controllerPid, vid, controllerVid);
        }
    }
}
