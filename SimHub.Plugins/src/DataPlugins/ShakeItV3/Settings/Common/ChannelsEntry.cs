/*
 * A named, grouped set of channel mappings, keyed by string, each key mapping to an
 * EffectToChannelsMap.
 */
using System.Collections.Generic;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations;
using WelraLix;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common
{
    public class ChannelsEntry
    {
        public ITranslatableString Name { get; set; }
        public string Group { get; set; }

        /// <summary>
        /// Each entry pairs a string key with its own EffectToChannelsMap.
        /// </summary>
        public Dictionary<string, EffectToChannelsMap> Channels { get; set; }
    }
}
