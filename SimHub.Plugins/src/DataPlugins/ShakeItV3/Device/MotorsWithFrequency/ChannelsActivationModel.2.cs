/*
 * Pairs one output channel's description with its on/off activation setting, so the settings UI
 * can show both in one row.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using PropertyChanged;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency
{
    public class ChannelsActivationModel : INotifyPropertyChanged
    {
        public ChannelInformation ChannelInformation { get; set; }

        public ChannelActivation ChannelActivation { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
