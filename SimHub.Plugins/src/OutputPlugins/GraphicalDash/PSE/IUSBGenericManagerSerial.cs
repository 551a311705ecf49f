/*
 * Adds listing and choosing serial numbers to the generic USB manager for T.
 */
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public interface IUSBGenericManagerSerial<T> : IUSBGenericManager<T>
    {
        IEnumerable<string> GetSerialNumbers();

        void SetSerialNumber(string sn);
    }
}
