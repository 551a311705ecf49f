using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// A USBGenericManager whose device can be chosen by serial number: GetDriver opens the device
    /// with requestedSerialNumber (null: the first one found), GetSerialNumbers lists the known ones.
    /// </summary>
    public abstract class USBGenericManagerSerial<TDriver, TData> : USBGenericManager<TDriver, TData>, IUSBGenericManagerSerial<TData>
        where TDriver : class, LanleLio.Interfaces.IUSBDriver
    {
        protected string requestedSerialNumber;

        public abstract IEnumerable<string> GetSerialNumbers();

        /// <summary>
        /// A new serial number closes the current driver, so the next Display opens the requested device.
        /// </summary>
        public void SetSerialNumber(string sn)
        {
            if (requestedSerialNumber == sn) return;
            requestedSerialNumber = sn;
            Close();
        }
    }
}
