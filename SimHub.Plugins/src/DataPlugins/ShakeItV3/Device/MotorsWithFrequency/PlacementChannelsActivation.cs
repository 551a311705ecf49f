/*
 * Holds the channel activations for one effect placement, keyed by channel index. Get fills a
 * missing index with the provider's default activation for that placement and manager.
 * PlacementChannelsActivationModel is the UI-side wrapper: it exposes the placement as an
 * IPlacementProvider that is never a group and always yields exactly that one placement, plus a
 * collection of per-channel rows.
 */
using GameReaderCommon.Enums;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency
{
    public class PlacementChannelsActivation : INotifyPropertyChanged
    {
        internal ChannelActivation Get(int channelId, FFBPlacement placement, MotorsWithFrequencyOutputManagerBase manager)
        {
            return Channels.GetOrAdd(channelId, () => manager.ShakeItChannelsInfoProvider.CreateDefaultActivationFor(placement, manager), true);
        }

        public Dictionary<int, ChannelActivation> Channels { get; } = new Dictionary<int, ChannelActivation>();

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class PlacementChannelsActivationModel : IPlacementProvider, INotifyPropertyChanged
    {
        private PlacementChannelsActivation placementSettings;

        public FFBPlacement Placement { get; }

        public event EventHandler PlacementChanged;

        public ObservableCollection<ChannelsActivationModel> Channels { get; } = new ObservableCollection<ChannelsActivationModel>();

        public PlacementChannelsActivationModel(FFBPlacement placement, PlacementChannelsActivation placementSettings)
        {
            Placement = placement;
            this.placementSettings = placementSettings;
        }

        public bool IsGroup => false;

        public bool IsConditionalGroup => false;

        public IEnumerable<FFBPlacement> GetPlacements()
        {
            yield return Placement;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
