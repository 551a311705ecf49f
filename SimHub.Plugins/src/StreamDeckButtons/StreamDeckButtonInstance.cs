using System;
using Newtonsoft.Json;
using SimHub.Plugins.StreamDeckButtons.Models;

namespace SimHub.Plugins.StreamDeckButtons
{
    /// <summary>
    /// One key placed on a Stream Deck: its id, its mode and its button settings, as the key's
    /// settings message sends them.
    /// </summary>
    public class StreamDeckButtonInstance
    {
        public Guid Uid { get; set; } = Guid.NewGuid();

        public StreamDeckButtonInstanceMode InstanceMode { get; set; }

        public StreamDeckButtonSetting StreamDeckButtonSetting { get; set; } = new StreamDeckButtonSetting();

        /// <summary>
        /// The id of the template (ModelsProvider) a Template instance follows.
        /// </summary>
        public string ModelId { get; set; }

        /// <summary>
        /// The state that the key shows, as its host last worked it out.
        /// </summary>
        [JsonIgnore]
        public StreamDeckButtonState ActiveState { get; set; }

        /// <summary>
        /// The settings the key shows: a Template instance follows its template's (as last saved),
        /// its own while no template has its ModelId.
        /// </summary>
        public StreamDeckButtonSetting GetActiveSettings() => InstanceMode == StreamDeckButtonInstanceMode.Template && ModelId != null
            ? ModelsProvider.Instance.GetModelSettings(ModelId) ?? StreamDeckButtonSetting
            : StreamDeckButtonSetting;
    }
}
