using System;
using System.Drawing;
using System.IO;
using System.Linq;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.PersistantTracker;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Status;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Utilities;
using SimHub.Tests.DataPlugins;
using TaltaZa;
using Xunit;

namespace SimHub.Tests.RGB
{
    /// <summary>
    /// The matrix profile editor's actions (LedListMain) on the profile a driver computes. The driver's effect list and
    /// the converter's type map come from PluginFinder's DLL scan, which finds no DLL on Linux (AssemblyHelper.GetDlls
    /// lowercases the paths): the tests hand in the effect type as the scan gives it on Windows.
    /// </summary>
    public class RGBMatrixProfileEditTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "RGBMatrixProfileEditTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;
        private readonly RGBMatrixDriver driver;

        public RGBMatrixProfileEditTests()
        {
            manager = new PluginManager(root);
            manager.EnablePlugin(typeof(PersistantTrackerPlugin));
            driver = new RGBMatrixDriver(Path.Combine(root, "matrix.json"), DeviceKind.Matrix4x4);
        }

        public void Dispose()
        {
            driver.Dispose();
            Directory.Delete(root, true);
        }

        private Color[] Feed()
        {
            var data = new GameData { OldData = new GameFrame(), NewData = new GameFrame(), GameName = "TestGame" };
            GameFrame.Set(data, nameof(GameData.GameRunning), true);
            manager.OnDataUpdated(data);
            return driver.GetResult(1, 0, Rotation.Normal);
        }

        [Fact]
        public void AnAddedEffectShowsWhileForcedUntilForcingIsCleared()
        {
            var profile = driver.Settings.CurrentProfile;
            profile.AddEffect(new RGBContainerFactory { ContainerType = typeof(AbsOnContainer) });
            var abs = (AbsOnContainer)profile.LedContainers.Single();
            abs.Color = Color.Red;
            abs.BlinkEnabled = false;

            Assert.Equal(Color.Black.ToArgb(), Feed()[0].ToArgb());
            abs.ForceActive = true;
            Assert.Equal(Color.Red.ToArgb(), Feed()[0].ToArgb());
            profile.ClearForceActive();
            Assert.Equal(Color.Black.ToArgb(), Feed()[0].ToArgb());
        }

        [Fact]
        public void ACopiedEffectIsReadBackAsItsOwnType()
        {
            // CopyLeds puts this JSON on the clipboard; PasteEffect reads it through the converter.
            LedContainerJsonConverter.ActionTypes[nameof(DrsOnContainer)] = new ActionDescriptor { ActionType = typeof(DrsOnContainer) };
            var json = new DrsOnContainer { Color = Color.Blue, Width = 3 }.ToJson(false);
            var pasted = Assert.IsType<DrsOnContainer>(JsonConvert.DeserializeObject<MatrixContainerBase>(json, new LedContainerJsonConverter()));
            Assert.Equal(Color.Blue.ToArgb(), pasted.Color.ToArgb());
            Assert.Equal(3, pasted.Width);
        }
    }
}
