/*
 * Declares the contract for a light device: its capture areas, connection flag, name, description,
 * white-channel support and use, relative brightness, and color correction settings. JSON for the
 * interface goes through AbstractConverter with AssociatedBTDevice as its second type argument.
 * SpreadingDirection gives two directions, clockwise and anticlockwise.
 */
using Simhub.Plugins.SimuLight.Core;
using SimHub.Plugins.SettingsBuilderModule;
using Simhub.Plugins.SimuLight.Core.Colors;
using Newtonsoft.Json;

namespace Simhub.Plugins.SimuLight.Models
{
    public enum SpreadingDirection
    {
        Clockwise, AntiClockwise
    }



    [JsonConverter(typeof(AbstractConverter<ILightDevice, AssociatedBTDevice>))]
    public interface ILightDevice : IAbstractSerialize, System.IDisposable
    {
        System.Collections.Generic.IEnumerable<CaptureArea> AllAreas { get; }
        bool IsConnected { get; set; }
        string Name { get; }
        string Description { get; }

        bool SupportsWhite { get; }
        bool UseWhite { get; set; }
        double RelativeBrightness { get; set; }

        ColorCorrectionSettings ColorCorrectionSettings { get; }
    }
}
