/*
 * LED repeat modes, with Simple as the zero default next to the incrementing and decrementing
 * source variants.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS
{
    public enum RepeatMode
    {
        Simple,

        IncrementSource,

        DecrementSource
    }
}
