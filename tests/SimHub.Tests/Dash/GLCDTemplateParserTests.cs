using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SerialDash;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.Dash;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using Xunit;

namespace SimHub.Tests.Dash
{
    /// <summary>
    /// The rules of a graphical LCD template: an include shifts only its own items, and a variable it
    /// sets is read by the items after it.
    /// </summary>
    public class GLCDTemplateParserTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "GLCDTemplateParserTests" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void IncludeShiftsItsItemsAndSharesItsVariables()
        {
            Directory.CreateDirectory(root);
            // The variable named 'Label' is read below as context.label, so the name matches
            // regardless of case.
            File.WriteAllText(Path.Combine(root, "inc.ini"), "[variable_v]\nNAME='Label'\nVALUE='abc'\n[text_t]\nTEXT='x'\nX=1\nY=2\n");
            var file = Path.Combine(root, "part1.ini");
            File.WriteAllText(file, "[include_a]\nFILENAME=inc.ini\nX=5\nY=1\n[text_b]\nTEXT=[context.label]\nX=0\nY=0\n");
            var manager = new PluginManager(root);

            var lcd = new LcdData();
            new GLCDTemplateParser(file, manager).Execute(lcd, manager);

            var texts = lcd.RenderData.Cast<LcdText>().Select(i => $"{i.Text}@{i.X},{i.Y}");
            // The include at (5,1) moves its text from (1,2) to (6,3). text_b comes after the
            // include, stays at (0,0) and reads the variable the include set.
            Assert.Equal(new[] { "x@6,3", "abc@0,0" }, texts);
        }

        [Fact]
        public void TemplateThatIncludesItselfDrawsItsItemsOnce()
        {
            Directory.CreateDirectory(root);
            var file = Path.Combine(root, "self.ini");
            File.WriteAllText(file, "[text_t]\nTEXT='x'\nX=1\nY=2\n[include_a]\nFILENAME=self.ini\n");
            var manager = new PluginManager(root);

            var lcd = new LcdData();
            new GLCDTemplateParser(file, manager).Execute(lcd, manager);

            var texts = lcd.RenderData.Cast<LcdText>().Select(i => $"{i.Text}@{i.X},{i.Y}");
            // The self-include adds nothing, so the template neither repeats nor recurses without
            // end.
            Assert.Equal(new[] { "x@1,2" }, texts);
        }

        [Fact]
        public void ScreenWithAnEmptySlotBeyondTheFirstScreensSlotsIsShown()
        {
            Directory.CreateDirectory(root);
            var file = Path.Combine(root, "t.ini");
            File.WriteAllText(file, "[text_t]\nTEXT='x'\n");
            var manager = new PluginManager(root);
            // first has one slot; second has a second, empty slot beyond it.
            var first = new GLCDTemplate { GameNotRunningScreen = true };
            first.Templates.Add(new GLCDTemplateParser(file, manager));
            var second = new GLCDTemplate { GameNotRunningScreen = true };
            second.Templates.Add(new GLCDTemplateParser(file, manager));
            second.Templates.Add(null);
            var displays = new DisplayManager_GLCD(manager);
            displays.NextDisplay();

            var shown = displays.ShowDisplay(false, new[] { first, second }, 0, new MultipleSerialDashController(new List<DashSettings>()));

            // After NextDisplay the second screen is shown despite its empty slot.
            Assert.Same(second, shown);
        }

        public void Dispose()
        {
            // Cleanup failures are ignored so they cannot fail the test.
            try { Directory.Delete(root, true); } catch { }
        }
    }
}
