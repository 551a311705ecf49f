/*
 * Per-channel enabled flag; PropertyChanged weaving raises change notifications when IsEnabled is
 * set.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency
{
    using PropertyChanged;

    [AddINotifyPropertyChangedInterface]
    public class ChannelActivation
    {
        public bool IsEnabled
        {
            get;
            set;
        }
    }
}
