/*
 * Pairs a channel's information with its activation state in one bindable object; replacing either
 * part raises a change notification.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency
{
    using PropertyChanged;

    [AddINotifyPropertyChangedInterface]
    public class ChannelsActivationModel
    {
        public ChannelInformation ChannelInformation
        {
            get;
            set;
        }

        public ChannelActivation ChannelActivation
        {
            get;
            set;
        }
    }
}
