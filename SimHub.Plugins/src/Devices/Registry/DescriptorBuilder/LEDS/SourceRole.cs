/*
 * Role an LED source plays, with Ignore as zero, followed by telemetry, button, extra and matrix.
 */
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS
{
    public enum SourceRole
    {
        Ignore,

        Telemetry,

        Button,

        Extra,

        Matrix
    }
}
