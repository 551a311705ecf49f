using Newtonsoft.Json;
using SimHub.Plugins.SettingsBuilderModule;
using SimHub.Plugins.SimuLight.AreasProfiles;
using SimHub.Plugins.SimuLight.Core.Colors;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.SimuLight.Models
{
    /// <summary>
    /// Represents a light device
    /// </summary>
    [JsonConverter(typeof(AbstractConverter<ILightDevice, AssociatedBTDevice>))]
    public interface ILightDevice : IAbstractSerialize, IDisposable
    {
        /// <summary>
        /// Capture areas owned by device
        /// </summary>
        IList<CaptureArea> AllAreas { get; }

        /// <summary>
        /// Groups the capture areas are in
        /// </summary>
        IList<CaptureAreaGroup> AreasGroups { get; }

        /// <summary>
        /// Called when capture area collection is changed
        /// </summary>
        event EventHandler AllAreasChanged;

        /// <summary>
        /// Called when device enabled state is changed
        /// </summary>
        event EventHandler OnIsEnabledChanged;

        /// <summary>
        /// Indicates whether device is connected or not
        /// </summary>
        bool IsConnected { get; set; }
        /// <summary>
        /// Device name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Device description
        /// </summary>
        string Description { get; }
        /// <summary>
        /// Whether device supports the white light or not
        /// </summary>
        bool SupportsWhite { get; }
        /// <summary>
        /// Whether to use white color or not
        /// </summary>
        bool UseWhite { get; set; }
        /// <summary>
        /// Gets or sets color relative brightness
        /// </summary>
        double RelativeBrightness { get; set; }

        /// <summary>
        /// Gets color correction settings
        /// </summary>
        ColorCorrectionSettings ColorCorrectionSettings { get; }

        /// <summary>
        /// Gets capture areas settings
        /// </summary>
        AreaProfile AreaProfile { get; set; }

        /// <summary>
        /// Gets whether device is enabled or not
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// Sends colro to device
        /// </summary>
        void SetColors(IList<ColorResult> colors);
        /// <summary>
        /// Stops device and turn off leds
        /// </summary>
        void Stop();

        /// <summary>
        /// Called when device enabled state changed
        /// </summary>
        void DeviceEnabledChanged(ILightDevice device);
    }
}
