/*
 * Adds serial number listing and selection to the generic USB manager contract.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public interface IUSBGenericManagerSerial<T> : IUSBGenericManager<T>
    {
        System.Collections.Generic.IEnumerable<string> GetSerialNumbers();

        void SetSerialNumber(string sn);
    }
}
