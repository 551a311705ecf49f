/*
 * Device states; Disabled is first, so it is the value of any unset field.
 */
namespace SimHub.Plugins.Devices
{
    public enum DeviceState
    {
        Disabled,

        Connected,

        PartiallyConnected,

        Scanning,

        Suspended
    }
}
