/*
 * An LED device manager that can be asked to make sure it is connected.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public interface IConnectableLedDeviceManager
    {
        void EnsureConnected();
    }
}
