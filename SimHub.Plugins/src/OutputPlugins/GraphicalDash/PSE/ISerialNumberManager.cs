/*
 * Extends ILedDeviceManager with listing known serial numbers and requesting a particular one.
 */
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public interface ISerialNumberManager : ILedDeviceManager
    {
        IEnumerable<string> GetKnownSerialNumbers();

        void SetRequestedSerialNumber(string sn);
    }
}
