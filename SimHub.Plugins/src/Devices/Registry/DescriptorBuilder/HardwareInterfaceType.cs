/*
 * Ways a descriptor reaches its hardware: standard serial or HID, screen pass-through, a named
 * protocol, or one further dedicated kind.
 */
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public enum HardwareInterfaceType
    {
        StandardSerial,

        StandardHID,

        ScreenPassThrough,

        NamedProtocol,

        Valravo
    }
}
