/*
 * Presents one gain value for a mono view of an audio channel's global maps: reading returns the
 * first map's gain, and writing copies the new value onto every map in Maps.
 */
using PropertyChanged;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Audio
{
    [AddINotifyPropertyChangedInterface]
    public class BuiltInMapMonoModel
    {
        private AudioChannelSettings audioChannelSettings;

        public BuiltInMapMonoModel(AudioChannelSettings audioChannelSettings)
        {
            this.audioChannelSettings = audioChannelSettings;
        }

        public double Gain
        {
            get
            {
                // First() throws if Maps is empty, so at least one map must exist before Gain is
                // read or set, since the setter reads it too.
                return audioChannelSettings.GlobalChannelsSettingsEx.Maps.First().Value.Gain;
            }
            set
            {
                // Only the first map's gain is compared, so when it already equals the value no
                // map is written.
                if (Gain == value)
                {
                    return;
                }

                foreach (var item in audioChannelSettings.GlobalChannelsSettingsEx.Maps)
                {
                    item.Value.Gain = value;
                }
            }
        }
    }
}
