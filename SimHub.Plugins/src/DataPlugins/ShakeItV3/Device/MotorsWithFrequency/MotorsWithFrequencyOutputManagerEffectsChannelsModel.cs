/*
 * View model that lists, for each effect in a container, one activation row per output channel.
 * The constructor reads the container's DeviceChannelActivationSettings, subscribes to its
 * property changes and builds the rows. It rebuilds them whenever the container reports an
 * "Effects" change.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency
{
    public class MotorsWithFrequencyOutputManagerEffectsChannelsModel : INotifyPropertyChanged
    {
        public MotorsWithFrequencyOutputManagerEffectsChannelsModel(EffectsContainerBase effectsContainerBase, MotorsWithFrequencyOutputManagerBase managerBase)
        {
            EffectsContainerBase = effectsContainerBase;
            Manager = managerBase;
            this.Settings = effectsContainerBase.SettingsStore.GetSettings<DeviceChannelActivationSettings>();
            (effectsContainerBase as INotifyPropertyChanged).PropertyChanged += MotorsWithFrequencyOutputManagerEffectsChannelsModel_PropertyChanged;
            BuildOrUpdateModel();
        }

        public EffectsContainerBase EffectsContainerBase { get; }

        [JsonIgnore]
        public MotorsWithFrequencyOutputManagerBase Manager { get; }

        public DeviceChannelActivationSettings Settings { get; }

        public ObservableCollection<PlacementChannelsActivationModel> Data { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void MotorsWithFrequencyOutputManagerEffectsChannelsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Effects")
            {
                BuildOrUpdateModel();
            }
        }

        /// <summary>
        /// Builds a new collection and then assigns Data; it does not edit the old one in place.
        /// Rows use the same placement store and the same channel index order as UpdateOutput, so a
        /// toggle here changes the ChannelActivation that output reads. Two effects with the same
        /// placement both read the store for that placement.
        /// </summary>
        private void BuildOrUpdateModel()
        {
            var data = new ObservableCollection<PlacementChannelsActivationModel>();
            foreach (EffectBase effect in EffectsContainerBase.Effects)
            {
                // Creates the placement's store on first use, so opening the UI can add settings
                // entries.
                var placementActivation = this.Settings.Get(effect.Placement);
                var placementModel = new PlacementChannelsActivationModel(effect.Placement, placementActivation);
                int channelIndex = 0;
                foreach (ChannelInformation channel in Manager.ShakeItChannelsInfoProvider.GetChannels(Manager))
                {
                    placementModel.Channels.Add(new ChannelsActivationModel
                    {
                        ChannelActivation = placementActivation.Get(channelIndex, effect.Placement, Manager),
                        ChannelInformation = channel
                    });
                    channelIndex++;
                }
                data.Add(placementModel);
            }
            Data = data;
        }
    }
}
