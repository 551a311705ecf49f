using System;
using System.IO;
using System.Linq;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins;
using SimHub.Plugins.DataPlugins.SystemInfo;
using Xunit;

namespace SimHub.Tests.DataPlugins
{
    /// <summary>
    /// The system info provider as the manager holds it, with its sources and their settings.
    /// </summary>
    public class SystemInfoTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance, shared by both managers in a test.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "SystemInfoTests" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private SystemInfosProvider Start(out PluginManager manager)
        {
            manager = new PluginManager(root);
            manager.EnablePlugin(typeof(SystemInfosProvider));
            return manager.GetPlugin<SystemInfosProvider>();
        }

        [Fact]
        public void TheEnabledSourceIsStartedAndItsReadingsArePublished()
        {
            var provider = Start(out var manager);
            // The SimHub source starts by default. Afterburner stays off and has no instance.
            Assert.IsType<SystemInfoPlugin>(provider.Plugins.Single(p => p.Name == "SimHub").Instance);
            Assert.Null(provider.Plugins.Single(p => p.Name == "Afterburner").Instance);
            Assert.Equal(0.0, manager.GetPropertyValue("SystemInfoPlugin.CPULoadPercent"));
            // The published memory load is the setting's current value.
            Assert.Equal(manager.GetPropertyValue("SystemInfoPlugin.MemoryLoadPercent"), provider.Settings.MemoryLoad.GetValue());
        }

        [Fact]
        public void ADisabledSourceIsEndedAndStaysOffInTheNextSession()
        {
            var provider = Start(out var manager);
            var simhub = provider.Plugins.Single(p => p.Name == "SimHub");

            // Disabling ends the source at once and drops its instance.
            simhub.IsEnabled = false;
            Assert.Null(simhub.Instance);
            // Ending the manager leaves the off state in root for the next one.
            manager.End();

            // A new manager on the same root.
            var next = Start(out _);
            Assert.Null(next.Plugins.Single(p => p.Name == "SimHub").Instance);
        }
    }
}
