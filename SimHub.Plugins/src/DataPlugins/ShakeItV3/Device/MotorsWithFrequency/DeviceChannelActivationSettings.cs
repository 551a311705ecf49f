/*
 * Settings that keep one PlacementChannelsActivation per FFBPlacement in the get-only, still
 * mutable Channels dictionary.
 */
using GameReaderCommon.Enums;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System.Collections.Generic;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency
{
    public class DeviceChannelActivationSettings : AbstractSettingsBase
    {
        public Dictionary<FFBPlacement, PlacementChannelsActivation> Channels{ get; } = new Dictionary<FFBPlacement, PlacementChannelsActivation>();

        /// <summary>
        /// Delegates to GetOrAdd with a factory that builds an empty PlacementChannelsActivation
        /// for a placement that has no entry yet.
        /// </summary>
        internal PlacementChannelsActivation Get(FFBPlacement placement)
        {
            return this.Channels.GetOrAdd(placement, () => new PlacementChannelsActivation(), true);
        }
    }
}
