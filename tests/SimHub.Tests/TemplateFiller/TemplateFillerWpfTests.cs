using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using SimHub.Tests.WelraLix;
using TemplateFiller;
using TemplateFiller.PinoutControls;
using TemplateFiller.Utilities;
using Xunit;

namespace SimHub.Tests.TemplateFiller
{
    /// <summary>
    /// The main window and the board previews are WPF controls: these run on Windows only.
    /// </summary>
    public class TemplateFillerWpfTests
    {
        [WpfFact]
        public void BoardPinsAreThoseOfItsPreviewAndTakeTheEntriesPins()
        {
            // WPF controls must be created and used on an STA thread, so the preview is built and
            // checked inside this call.
            StaThread.Run(() =>
            {
                var nano = ArduinoBoards.GetBoards().Single(b => b.Id == "nano");
                // The keys are strings, so they are sorted numerically; in string order "10" would
                // come before "2".
                Assert.Equal(Enumerable.Range(0, 22).Select(i => i.ToString()), nano.PreviewControl.PinsControls.Keys.OrderBy(int.Parse));

                var entries = TemplateFillerTests.ReadTemplate();
                entries.ForEach(e => { e.IsEnabled = true; e.Group = "LEDs"; });
                entries[0].Value = "1";
                // As the asserts below read this list, pin 18 takes the usage "SDA".
                entries[0].Pins = "328:18,SDA;19,SCL";
                nano.PreviewControl.Update(entries);

                // LED_PIN's default value 6 puts its name on pin 6.
                Assert.Equal("LED_PIN", nano.PreviewControl.PinsControls["6"].Usage);
                Assert.Equal("SDA", nano.PreviewControl.PinsControls["18"].Usage);
                // No entry uses pin 7, so its usage stays null.
                Assert.Null(nano.PreviewControl.PinsControls["7"].Usage);
            });
        }

        [WpfFact]
        public void SketchIsFilledAndWrittenWithItsConditions()
        {
            // A fresh folder per run, so parallel or repeated runs never share a sketch.
            var dir = Path.Combine(Path.GetTempPath(), "TemplateFiller-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(dir, "GroupPictures"));
            var sketch = Path.Combine(dir, "DisplayClientV2.ino");
            File.WriteAllLines(sketch, new[]
            {
                "#define LED_COUNT 0 //{\"Group\":\"LEDs\",\"Name\":\"LED_COUNT\",\"DefaultValue\":\"0\",\"Type\":\"int\"}",
                "#define LED_PIN 6 //{\"Name\":\"LED_PIN\",\"DefaultValue\":\"6\",\"Type\":\"pin\",\"Condition\":\"LED_COUNT > 0\"}",
                "#define INCLUDE_LEDS //{\"Name\":\"INCLUDE_LEDS\",\"Type\":\"autodefine\",\"Condition\":\"LED_COUNT > 0\"}",
                "#define INCLUDE_GAMEPAD //{\"Name\":\"INCLUDE_GAMEPAD\",\"Type\":\"autodefine\",\"Condition\":\"LED_COUNT > 100\"}",
            });
            // The current directory is process-wide, and the window reads the sketch from it, so
            // it is restored in the finally block.
            var cwd = Environment.CurrentDirectory;
            try
            {
                StaThread.Run(() =>
                {
                    Environment.CurrentDirectory = dir;
                    var window = new MainWindow();
                    var ledPin = window.TemplateContentDict["LED_PIN"].entry;
                    // LED_PIN's condition "LED_COUNT > 0" is false at the default of 0.
                    Assert.False(ledPin.IsEnabled);

                    ((IntAdapter)window.TemplateGroups.Single().Entries.First().Adapter).IntValue = 30;
                    // LED_COUNT, the first entry of the only group, is now 30, so the condition
                    // holds.
                    Assert.True(ledPin.IsEnabled);
                    // SaveSketch is private and is looked up by name; renaming it makes GetMethod
                    // return null and this line throw.
                    typeof(MainWindow).GetMethod("SaveSketch", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, null);
                });
                var lines = File.ReadAllLines(sketch);
                // The trailing space keeps a value such as 300 from passing as 30.
                Assert.StartsWith("#define LED_COUNT 30 ", lines[0]);
                Assert.StartsWith("#define INCLUDE_LEDS ", lines[2]);
                // At 30, "LED_COUNT > 100" fails, so this autodefine is written commented out.
                Assert.StartsWith("//#define INCLUDE_GAMEPAD ", lines[3]);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                Directory.Delete(dir, true);
            }
        }

        [WpfFact]
        public void UploadHistoryEntryKeepsTheValuesItHad()
        {
            var dir = Path.Combine(Path.GetTempPath(), "TemplateFiller-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(dir, "GroupPictures"));
            File.WriteAllText(Path.Combine(dir, "DisplayClientV2.ino"),
                "#define LED_COUNT 0 //{\"Group\":\"LEDs\",\"Name\":\"LED_COUNT\",\"DefaultValue\":\"0\",\"Type\":\"int\"}");
            var settingsPath = SettingsHelpers.GetSettingsPath();
            var settingsBefore = File.Exists(settingsPath) ? File.ReadAllText(settingsPath) : null;
            var cwd = Environment.CurrentDirectory;
            try
            {
                StaThread.Run(() =>
                {
                    Environment.CurrentDirectory = dir;
                    var window = new MainWindow();
                    var ledCount = window.TemplateContentDict["LED_COUNT"].entry;
                    ledCount.Value = "30";
                    typeof(MainWindow).GetMethod("UpdateUploadHistory", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, null);
                    ledCount.Value = "40";

                    Assert.Equal("30", window.Settings.RecentUploads[0].Content.Single(e => e.Name == "LED_COUNT").Value);
                });
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                Directory.Delete(dir, true);
                if (settingsBefore != null) File.WriteAllText(settingsPath, settingsBefore);
                else File.Delete(settingsPath);
            }
        }
    }
}
