/*
 * Combines two serial-number-capable managers behind one. The driver comes from T2 first and from
 * T1 only when T2 yields none; serial numbers are listed from both, and a requested serial number
 * is sent to both.
 */
using System.Collections.Generic;
using System.Linq;
using LanleLio;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class LedsGenericManagerAggregatorWithSN<T1, T2> : LedsGenericManager<ILedDriverBase>, ISerialNumberManager where T1 : ILedDeviceManager, ISerialNumberManager, new() where T2 : ILedDeviceManager, ISerialNumberManager, new()
    {
        private T2 t2;
        private T1 t1;
        public LedsGenericManagerAggregatorWithSN() : base()
        {
            t1 = new();
            t2 = new();
        }
        public override ILedDriverBase GetDriver()
        {
            // GetDriver is looked up by name on each runtime type and invoked by reflection. The
            // as cast turns a null or non-ILedDriverBase result into null, which triggers the
            // fallback to t1.
            return t2.GetType().GetMethod(nameof(GetDriver)).Invoke(t2, null) as ILedDriverBase ?? t1.GetType().GetMethod(nameof(GetDriver)).Invoke(t1, null) as ILedDriverBase;
        }

        public IEnumerable<string> GetKnownSerialNumbers()
        {
            return t1.GetKnownSerialNumbers().Concat(t2.GetKnownSerialNumbers());
        }

        public void SetRequestedSerialNumber(string sn)
        {
            t1.SetRequestedSerialNumber(sn);
            t2.SetRequestedSerialNumber(sn);
        }
    }
}
