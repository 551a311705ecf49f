using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.ProfilesCommon;
using SimHub.Plugins.SimuLight.Models;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SimHub.Plugins.SimuLight.AreasProfiles
{
    /// <summary>
    /// Capture areas profile.
    /// </summary>
    public class AreaProfile : ProfileBase<AreaProfile, AreaProfileStore>
    {
        /// <summary>
        /// Single capture areas
        /// </summary>
        [JsonProperty("SingleAreasEx")]
        public Dictionary<Guid, CaptureArea> SingleAreas { get; } = new Dictionary<Guid, CaptureArea>();

        /// <summary>
        /// Multiple capture areas
        /// </summary>
        public Dictionary<Guid,List<CaptureArea>> MultipleAreas { get; } = new Dictionary<Guid, List<CaptureArea>>();

        /// <summary>
        /// Devices activations
        /// </summary>
        public Dictionary<Guid, bool> DeviceActivations { get; } = new Dictionary<Guid, bool>();

        /// <inheritdoc/>
        public override System.Windows.Controls.Control ProfileContentControl => null;

        /// <inheritdoc/>
        public override void CopyProfilePropertiesFrom(AreaProfile p)
        {
          
        }
    }
}
