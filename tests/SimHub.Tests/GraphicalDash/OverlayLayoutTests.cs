using System;
using System.IO;
using System.Linq;
using System.Windows;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Overlays;
using Xunit;

namespace SimHub.Tests.GraphicalDash
{
    /// <summary>
    /// An overlay layout saved by its manager's Save is found again by the lister that refreshes the plugin's layouts.
    /// </summary>
    public class OverlayLayoutTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "overlaylayouts_" + Guid.NewGuid().ToString("N"));

        public OverlayLayoutTests()
        {
            // LayoutsFolder is static. It points at this test's folder, and Dispose sets it back
            // to "OverlayLayouts" for other tests.
            OverlayLayoutsLister.LayoutsFolder = folder;
        }

        public void Dispose()
        {
            OverlayLayoutsLister.LayoutsFolder = "OverlayLayouts";
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        [Fact]
        public void SavedLayoutIsListedWithItsParts()
        {
            var layout = OverlayLayout.Create();
            layout.AutoStart = true;
            layout.Parts.Add(new OverlayLayoutPart { DashboardCode = "Overlay1", WindowPositionSettings = new WindowPositionSettings { Position = new Rect(10, 20, 300, 200) } });
            layout.Save();
            // A second, empty layout, so the lister must return both. The saved one is then told
            // apart by AutoStart.
            OverlayLayout.Create().Save();

            var layouts = OverlayLayoutsLister.GetLayouts();

            Assert.Equal(2, layouts.Count);
            var read = layouts.Single(i => i.AutoStart);
            Assert.Equal(layout.FileName, read.FileName);
            Assert.Equal("Overlay1", read.Parts.Single().DashboardCode);
            Assert.Equal(new Rect(10, 20, 300, 200), read.Parts.Single().WindowPositionSettings.Position);
        }

        [Fact]
        public void SavedLayoutIsListedWhenTheDashboardsPluginStarts()
        {
            var layout = OverlayLayout.Create();
            layout.Save();
            // Plugin data goes under the same folder so Dispose removes it too. Assert.Single
            // below shows that this subfolder is not listed as a layout.
            var manager = new PluginManager(Path.Combine(folder, "PluginsData"));

            // Enabling the plugin fills Settings.OverlayLayouts from LayoutsFolder.
            manager.EnablePlugin(typeof(GraphicalDashPlugin));

            Assert.Equal(layout.FileName, Assert.Single(manager.GetPlugin<GraphicalDashPlugin>().Settings.OverlayLayouts).FileName);
        }
    }
}
