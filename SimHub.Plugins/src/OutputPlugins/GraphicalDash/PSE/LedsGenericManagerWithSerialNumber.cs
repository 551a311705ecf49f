/*
 * Adds serial-number selection to the generic LED manager for a vendor and product ID pair. Known
 * serial numbers are looked up in SerialNumbersStore by that pair, and the chosen one is stored in
 * RequestedSerialNumber.
 */
using LanleLio;
using LanleLio.Interfaces;
using System.Collections.Generic;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public abstract class LedsGenericManagerWithSerialNumber<T> : LedsGenericManager<T>, ISerialNumberManager, ILedDeviceManager where T : class, ILedDriverBase
    {
        private int pid;
        private int vid;

        /// <summary>
        /// The IDs go to the base constructor and are also kept here to build the SerialPortRequest
        /// lookup.
        /// </summary>
        public LedsGenericManagerWithSerialNumber(int vid, int pid) : base(vid, pid)
        {
            this.pid = pid;
            this.vid = vid;
        }

        public string RequestedSerialNumber { get; private set; }

        public IEnumerable<string> GetKnownSerialNumbers() => SerialNumbersStore.GetKnownSerialNumbers(new SerialPortRequest(vid, pid));

        public void SetRequestedSerialNumber(string sn) => RequestedSerialNumber = sn;
    }
}
