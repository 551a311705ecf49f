/*
 * Two enums for screen descriptors, the screen model with Undefined as zero and the rotation with
 * Landscape as zero, so unset values read as Undefined and Landscape.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens
{
    public enum ScreenModel
    {
        Undefined,
        HDMI,
        Dalratra,
        USBD480,
        USBD480NX,
        RemoteHTML,
        MMF,
        Syvatia,
        Valravo
    }

    public enum ScreenRotation
    {
        Landscape,
        Portrait,
        LandscapeReversed,
        PortraitReversed
    }  
}
