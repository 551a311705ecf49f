using System.Collections.Generic;
using System.Linq;
using LanleLio.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// This class allows to try multiple ISerialNumberManager in a row.
    /// Because the default implementation in unable to take multiple PID/VID combination, that is required for some devices refering to the same serial number
    /// </summary>
    public class LedsGenericManagerAggregatorWithSN<T1,T2> : LedsGenericManager<ILedDriverBase>, ISerialNumberManager, ILedDeviceManager
        where T1 : ILedDeviceManager, ISerialNumberManager, new() 
        where T2 : ILedDeviceManager, ISerialNumberManager, new()
    {
        /// <summary>
        /// The two managers cover different VID/PID pairs that share one serial number.
        /// </summary>
        private T2 t2;
        private T1 t1;

        public LedsGenericManagerAggregatorWithSN()
        {
            t1 = new T1();
            t2 = new T2();
        }

        /// <summary>
        /// Reflection calls each manager's own GetDriver. T2 is tried first, and T1 is used only
        /// when T2 returns null or a result that is not an ILedDriverBase.
        /// </summary>
        public override ILedDriverBase GetDriver()
        {
            return t2.GetType().GetMethod("GetDriver").Invoke(t2, null) as ILedDriverBase ?? t1.GetType().GetMethod("GetDriver").Invoke(t1, null) as ILedDriverBase;
        }

        public IEnumerable<string> GetKnownSerialNumbers()
        {
            // Serial numbers from T1 come before those from T2, and duplicates are kept.
            return t1.GetKnownSerialNumbers().Concat(t2.GetKnownSerialNumbers());
        }

        public void SetRequestedSerialNumber(string sn)
        {
            // Both managers get the same serial number, so whichever one finds the device matches
            // the selection.
            t1.SetRequestedSerialNumber(sn);
            t2.SetRequestedSerialNumber(sn);
        }
    }
}
