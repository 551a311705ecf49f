/*
 * Defines two device managers that differ only in the identifier pair of their SerialPortRequest,
 * both with an snMinimumVersion of 1.01. The abstract base passes its mapper, that version, the
 * requested serial number and the request to AlnoNorUniversal.GetDevice. It uses the same request
 * to list known serial numbers from SerialNumbersStore, so the listing and the device lookup use
 * the same identifiers.
 */
using System.Collections.Generic;
using LanleLio;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GridByAlnonorDDU10: AlnoNorUniversalWithSN
    {
        /// <summary>
        /// Expression-bodied, so each read builds a new SerialPortRequest.
        /// </summary>
        protected override SerialPortRequest Request => new SerialPortRequest(0x4D8, 0xE761);
        protected override double snMinimumVersion => 1.01;
    }

    public class GridByAlnonorDDU5 : AlnoNorUniversalWithSN
    {
        protected override SerialPortRequest Request => new SerialPortRequest(0x4D8, 0xE677);
        protected override double snMinimumVersion => 1.01;
    }

    public abstract class AlnoNorUniversalWithSN : LedsGenericManager<AlnoNorUniversal>, ISerialNumberManager, ILedDeviceManager
    {
        protected abstract SerialPortRequest Request { get; }
        protected abstract double snMinimumVersion { get; }

        protected virtual IPhysicalMapper Mapper { get { return new NeutralLedsMapper(); } }

        /// <summary>
        /// Null until SetRequestedSerialNumber runs; GetDriver reads it at call time, so set it
        /// first.
        /// </summary>
        public string RequestedSerialNumber { get; private set; }

        public override AlnoNorUniversal GetDriver()
        {
            return (AlnoNorUniversal)AlnoNorUniversal.GetDevice(Mapper, snMinimumVersion, RequestedSerialNumber, Request);
        }

        public IEnumerable<string> GetKnownSerialNumbers()
        {
            return SerialNumbersStore.GetKnownSerialNumbers(Request);
        }

        public void SetRequestedSerialNumber(string sn)
        {
            RequestedSerialNumber = sn;
        }
    }
}
