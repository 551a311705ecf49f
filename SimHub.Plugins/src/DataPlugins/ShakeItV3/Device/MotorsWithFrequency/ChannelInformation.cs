/*
 * Holds a channel's Name, with change notification added by PropertyChanged weaving.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency
{
    using PropertyChanged;

    [AddINotifyPropertyChangedInterface]
    public class ChannelInformation
    {
        public string Name
        {
            get;
            set;
        }
    }
}
