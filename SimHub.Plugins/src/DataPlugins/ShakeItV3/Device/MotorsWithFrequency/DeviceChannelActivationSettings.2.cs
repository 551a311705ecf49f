/*
 * Per-container store of channel activations, keyed by effect placement. Get looks a placement up
 * through GetOrAdd, with a factory that creates an empty PlacementChannelsActivation when none is
 * stored yet.
 */
using System.Collections.Generic;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using TaltaZa.Extensions;
using GameReaderCommon.Enums;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency
{
    public class DeviceChannelActivationSettings : AbstractSettingsBase
    {
        internal PlacementChannelsActivation Get(FFBPlacement placement)
        {
            return Channels.GetOrAdd(placement, () => new PlacementChannelsActivation(), true);
        }

        public Dictionary<FFBPlacement, PlacementChannelsActivation> Channels { get; } = new Dictionary<FFBPlacement, PlacementChannelsActivation>();
    }
}
