using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TemplateFiller;
using TemplateFiller.Utilities;
using Xunit;

namespace SimHub.Tests.TemplateFiller
{
    public class TemplateFillerTests
    {
        // The control comments of a template, as a sketch carries them after "//".
        internal static List<TemplateEntry> ReadTemplate() => new[]
        {
            "{\"Group\":\"LEDs\",\"Name\":\"ENABLE_LEDS\",\"DefaultValue\":\"0\",\"Type\":\"bool\"}",
            "{\"Name\":\"LED_COUNT\",\"DefaultValue\":\"8\",\"Type\":\"int\",\"Max\":60}",
            "{\"Name\":\"BRIGHTNESS\",\"DefaultValue\":\"0.5\",\"Type\":\"double\"}",
            "{\"Name\":\"MODE\",\"DefaultValue\":\"0\",\"Type\":\"list\",\"ListValues\":\"0,Off;1,Blink\"}",
            "{\"Name\":\"LED_PIN\",\"DefaultValue\":\"6\",\"Type\":\"pin\",\"Min\":-1}",
        }.Select(json =>
        {
            var entry = JsonConvert.DeserializeObject<TemplateEntry>(json);
            // Value starts at the default, as a freshly read template would.
            entry.Value = entry.DefaultValue;
            return entry;
        }).ToList();

        [Fact]
        public void EntriesAreFilledByTheirKindAndWrittenBack()
        {
            var entries = ReadTemplate().ToDictionary(e => e.Name);

            // A bool entry with "0" is inactive. Setting its adapter to true writes "1".
            Assert.False(entries["ENABLE_LEDS"].Active);
            entries["ENABLE_LEDS"].Adapter.Value = true;
            ((IntAdapter)entries["LED_COUNT"].Adapter).IntValue = 30;
            ((DoubleAdapter)entries["BRIGHTNESS"].Adapter).DoubleValue = 0.75;
            var mode = (ListAdapter)entries["MODE"].Adapter;
            mode.Value = mode.Values.Single(v => v.Value == "Blink").Key;
            var pin = (PinAdapter)entries["LED_PIN"].Adapter;
            pin.PinValue = 9;
            pin.Enabled = false;

            Assert.True(entries["ENABLE_LEDS"].Active);
            // Blink's key is "1". The disabled pin writes -1, its Min.
            Assert.Equal(new[] { "1", "30", "0.75", "1", "-1" }, entries.Values.Select(e => e.Value));
            // A disabled pin shows its default, and enabling it again takes the default back.
            Assert.Equal(6, pin.PinValue);
            pin.Enabled = true;
            Assert.Equal("6", entries["LED_PIN"].Value);

            var written = JsonConvert.SerializeObject(entries["LED_COUNT"]);
            Assert.Contains("\"Value\":\"30\"", written);
            // The saved entry keeps Value but leaves out UniqueId and Min.
            Assert.DoesNotContain("UniqueId", written);
            Assert.DoesNotContain("\"Min\"", written);
        }

        [Fact]
        public void PresetSavedInTheSettingsIsRestored()
        {
            var path = SettingsHelpers.GetSettingsPath();
            // The real settings file is restored afterwards, so keep its content and whether its
            // folder existed.
            var before = File.Exists(path) ? File.ReadAllText(path) : null;
            var folderExisted = Directory.Exists(Path.GetDirectoryName(path));
            try
            {
                var entries = ReadTemplate();
                entries[1].Value = "30";
                var preset = new PresetV2 { Content = entries, BoardId = "nano", SerialPort = "COM3", Title = "saved" };
                var settings = new ApplicationSettings { LastPreset = preset };
                settings.RecentUploads.Add(preset);
                SettingsHelpers.SaveSettings(settings);

                var restored = SettingsHelpers.LoadSettings();

                Assert.Equal("nano", restored.LastPreset.BoardId);
                Assert.Equal("COM3", restored.RecentUploads.Single().SerialPort);
                Assert.True(PresetV2.ArePresetsEquals(preset, restored.LastPreset));
                // The preset holds this same list, so the change reaches it and it no longer
                // equals the restored copy.
                entries[1].Value = "31";
                Assert.False(PresetV2.ArePresetsEquals(preset, restored.LastPreset));
            }
            finally
            {
                // Put the old file back, delete only the file, or delete the folder this test
                // created.
                if (before != null) File.WriteAllText(path, before);
                else if (folderExisted) File.Delete(path);
                else Directory.Delete(Path.GetDirectoryName(path), true);
            }
        }
    }
}
