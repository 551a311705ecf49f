// Written for SimHub.Plugins: the button templates ("models") the button editors save and open, one JSON file
// each in the StreamDeckButtonsTemplates folder the plugin creates; no file declared them.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using TaltaZa;

namespace SimHub.Plugins.StreamDeckButtons.Models
{
    /// <summary>
    /// A saved button template: its id is its lower-cased name.
    /// </summary>
    public class ButtonModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public StreamDeckButtonInstance ButtonInstance { get; set; }
    }

    public class ModelsProvider
    {
        public static ModelsProvider Instance { get; } = new ModelsProvider();

        private const string Folder = "StreamDeckButtonsTemplates";

        private static string GetFileName(string id) => Path.Combine(Folder, id + ".json");

        private readonly Dictionary<string, StreamDeckButtonSetting> keysSettings = new Dictionary<string, StreamDeckButtonSetting>();

        public void SaveModel(string name, StreamDeckButtonInstance buttonInstance)
        {
            SaveModel(new ButtonModel { Id = name.ToLower(), Name = name }, buttonInstance);
        }

        /// <summary>
        /// Writes the model with a copy of the button, so later edits of the button leave the template as saved.
        /// </summary>
        public void SaveModel(ButtonModel model, StreamDeckButtonInstance buttonInstance)
        {
            model.ButtonInstance = buttonInstance.JsonCloneSimple();
            Directory.CreateDirectory(Folder);
            File.WriteAllText(GetFileName(model.Id), JsonConvert.SerializeObject(model, Formatting.Indented));
            lock (keysSettings)
                keysSettings[model.Id] = model.ButtonInstance.StreamDeckButtonSetting;
        }

        /// <summary>
        /// Null when no template has this id.
        /// </summary>
        public ButtonModel GetModel(string id)
        {
            var fileName = GetFileName(id);
            return File.Exists(fileName) ? JsonConvert.DeserializeObject<ButtonModel>(File.ReadAllText(fileName)) : null;
        }

        /// <summary>
        /// A new copy of the template's button, for editing it.
        /// </summary>
        public StreamDeckButtonInstance GetModelInstance(string id) => GetModel(id)?.ButtonInstance;

        /// <summary>
        /// The settings the keys following the template show: read once, then replaced by a new
        /// object at each save of the template, so that each key's host starts over with it.
        /// Null when no template has this id.
        /// </summary>
        public StreamDeckButtonSetting GetModelSettings(string id)
        {
            lock (keysSettings)
            {
                if (!keysSettings.TryGetValue(id, out var settings))
                    keysSettings[id] = settings = GetModelInstance(id)?.StreamDeckButtonSetting;
                return settings;
            }
        }
    }
}
