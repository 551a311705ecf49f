using System.IO;
using SimHub.Plugins.StreamDeckButtons;
using SimHub.Plugins.StreamDeckButtons.Models;
using Xunit;

namespace SimHub.Tests.StreamDeck
{
    public class StreamDeckTemplatesTests
    {
        // The button editor's "save as template", then the template editor opening it by the id the instance keeps.
        [Fact]
        public void SavedTemplateReopensAsACopyByItsLowerCasedName()
        {
            var button = new StreamDeckButtonInstance();
            button.StreamDeckButtonSetting.DefaultState.StaticLabel = "Pit";
            try
            {
                // Stored as "pit key.json" under StreamDeckButtonsTemplates. GetModel finds it by
                // the lower-cased id but keeps the name as given.
                ModelsProvider.Instance.SaveModel("Pit Key", button);
                // Changed after saving. The copy below must still read "Pit".
                button.StreamDeckButtonSetting.DefaultState.StaticLabel = "changed";

                Assert.Equal("Pit Key", ModelsProvider.Instance.GetModel("pit key").Name);
                var copy = ModelsProvider.Instance.GetModelInstance("pit key");
                Assert.Equal("Pit", copy.StreamDeckButtonSetting.DefaultState.StaticLabel);
                // An unknown id gives null.
                Assert.Null(ModelsProvider.Instance.GetModel("other key"));
            }
            finally
            {
                File.Delete(Path.Combine("StreamDeckButtonsTemplates", "pit key.json"));
            }
        }

        [Fact]
        public void TemplateModeKeyShowsItsTemplateAfterTheTemplateChanges()
        {
            var template = new StreamDeckButtonInstance();
            template.StreamDeckButtonSetting.DefaultState.StaticLabel = "Pit";
            try
            {
                ModelsProvider.Instance.SaveModel("Box Key", template);
                // A Template-mode key takes its settings from the model named by ModelId.
                var key = new StreamDeckButtonHost(new StreamDeckButtonInstance { InstanceMode = StreamDeckButtonInstanceMode.Template, ModelId = "box key" }, new DummySource(), "key1", false);
                Assert.Equal("Pit", key.ButtonSettings.DefaultState.StaticLabel);

                // The template editor's Save.
                template.StreamDeckButtonSetting.DefaultState.StaticLabel = "Box";
                // Saving over the existing model updates the key already built, with no new host.
                ModelsProvider.Instance.SaveModel(ModelsProvider.Instance.GetModel("box key"), template);
                Assert.Equal("Box", key.ButtonSettings.DefaultState.StaticLabel);
            }
            finally
            {
                File.Delete(Path.Combine("StreamDeckButtonsTemplates", "box key.json"));
            }
        }
    }
}
