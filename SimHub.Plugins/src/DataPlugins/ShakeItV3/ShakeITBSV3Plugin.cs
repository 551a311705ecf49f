/*
 * Declares the bass shaker plugin: the shared ShakeIt base with sound output and a localized
 * display name. It also prunes stored audio channel settings after they load.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using WelraLix;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio;
using System.Windows.Input;
using System.Drawing.Imaging;

namespace SimHub.Plugins.DataPlugins.ShakeItV3
{
    [PluginName("ShakeIt Bass Shakers")]
    [PluginAuthor("SimHub")]
    [PluginDescription("Provide ShakeIt (tactile feedback) features for bass shakers")]
    [CertifiedPlugin()]
    public class ShakeITBSV3Plugin : ShakeITV3PluginBase<SoundOutputManager, ShakeItSettings<SoundOutputManager>>
    {
        /// <summary>
        /// The base receives the settings key, a localized title and false, the same form the
        /// motors plugin uses.
        /// </summary>
        public ShakeITBSV3Plugin() : base("ShakeITBassShakers", SLoc.GetValue("ShakeItSettings_SoundOutput", null), false)
        {
        }

        /// <summary>
        /// Runs the base load first, then drops channels that are disabled and have both an empty
        /// global channel map and an empty effect map, keeping only channels that carry state.
        /// </summary>
        protected override void SettingsLoaded(ShakeItSettings<SoundOutputManager> settings)
        {
            //Clean useless settings
            base.SettingsLoaded(settings);
            // ToList takes a snapshot, because removing keys from the dictionary while enumerating
            // it directly would throw.
            foreach (KeyValuePair<string, AudioChannelSettings> p in settings.OutputManager.ChannelsSettings.ToList())
            {
                if (!p.Value.IsEnabled && p.Value.GlobalChannelsSettings.IsEmpty && p.Value.EffectToChannelsMapStore.IsEmpty)
                {
                    settings.OutputManager.ChannelsSettings.Remove(p.Key);
                }
            }
            // This second pass applies the same test to the set the first pass already pruned.
            foreach (KeyValuePair<string, AudioChannelSettings> p in settings.OutputManager.ChannelsSettings.ToList())
            {
                if (!p.Value.IsEnabled && p.Value.GlobalChannelsSettings.IsEmpty && p.Value.EffectToChannelsMapStore.IsEmpty)
                {
                    settings.OutputManager.ChannelsSettings.Remove(p.Key);
                }
            }
        }
    }
}
