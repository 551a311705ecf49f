/*
 * LED device manager that also lists known serial numbers and accepts a requested one.
 */
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public interface ISerialNumberManager: ILedDeviceManager
    {
        IEnumerable<string> GetKnownSerialNumbers();

        void SetRequestedSerialNumber(string sn);
    }
}
