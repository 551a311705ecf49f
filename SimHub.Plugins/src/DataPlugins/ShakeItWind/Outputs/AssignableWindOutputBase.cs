/*
 * Keeps a serialized list of per-channel role mappings for outputs whose channels can be assigned.
 * On first access the list is padded or trimmed to the subclass's channel count. Channels exposes
 * the list to views with 1-based channel numbers.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public abstract class AssignableWindOutputBase:OutputBase
    {
        // This memeber is required so that we can serialize channel mappings
        [DataMember]
        [JsonProperty]
        private List<ChannelMapping> ChannelMappings { get; } = new List<ChannelMapping>();

        /// <summary>
        /// Set after the first resize, so the list is never resized again, even if GetChannelCount
        /// changes.
        /// </summary>
        private bool MappingsInitialized = false;

        protected virtual int GetChannelCount() => 12;
        /// <summary>
        /// A loaded list with too few entries is padded using CreateMapping at the missing index,
        /// and a list with too many has its trailing entries removed. For example, 3 saved entries
        /// with a count of 2 leave entries 0 and 1.
        /// </summary>
        public List<ChannelMapping> GetMappings()
        {
            if (!MappingsInitialized)
            {
                while (ChannelMappings.Count < GetChannelCount())
                {
                    ChannelMappings.Add(CreateMapping(ChannelMappings.Count));
                }

                while (ChannelMappings.Count > GetChannelCount())
                {
                    ChannelMappings.RemoveAt(ChannelMappings.Count - 1);
                }

                MappingsInitialized = true;
            }

            return ChannelMappings;
        }

        /// <summary>
        /// Subclasses override this to give default roles per index; the base returns a mapping
        /// with Role at its default value.
        /// </summary>
        protected virtual ChannelMapping CreateMapping(int idx)
        {
            return new ChannelMapping();
        }

        /// <summary>
        /// Yields pairs keyed from 1, so index 0 appears as channel 1. It is not serialized because
        /// ChannelMappings already holds the data.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<KeyValuePair<int, ChannelMapping>> Channels
        {
            get
            {
                var mappings = GetMappings();
                for (int i = 0; i < GetChannelCount(); i++)
                {
                    yield return new KeyValuePair<int, ChannelMapping>(i + 1, mappings[i]);
                }
            }
        }
    }
}
