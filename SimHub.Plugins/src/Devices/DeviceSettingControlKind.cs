/*
 * Kind of settings control shown for a device, with None as the zero default.
 */
namespace SimHub.Plugins.Devices
{
    public enum DeviceSettingControlKind 
    {
        None,

        Controls,

        Extension,

        Connection
    }
}
