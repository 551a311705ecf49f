/*
 * Adds serial number support to the generic LED manager. It keeps the vid and pid it passes to the
 * base, so it can list the serial numbers already known for that pair. It also stores the serial
 * number a caller asks for.
 */
using System.Collections.Generic;
using LanleLio.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public abstract class LedsGenericManagerWithSerialNumber<T> : LedsGenericManager<T>, ISerialNumberManager where T : class, ILedDriverBase
    {
        private int pid;
        private int vid;

        public string RequestedSerialNumber { get; private set; }

        public LedsGenericManagerWithSerialNumber(int vid, int pid) : base(vid, pid)
        {
            this.pid = pid;
            this.vid = vid;
        }

        public IEnumerable<string> GetKnownSerialNumbers()
        {
            // Builds a new request object from the stored ids on each call.
            return LanleLio.SerialNumbersStore.GetKnownSerialNumbers(new TaltaZa.Serial.SerialPortRequest(vid, pid));
        }

        public void SetRequestedSerialNumber(string sn)
        {
            // Only stored; a null or unknown value is kept as given.
            RequestedSerialNumber = sn;
        }
    }
}
