using System;
using System.Drawing;
using System.IO;
using System.Linq;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.PersistantTracker;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.LedsContainers;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Status;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Utilities;
using SimHub.Tests.WelraLix;
using TaltaZa;
using Xunit;

namespace SimHub.Tests.DataPlugins
{
    /// <summary>
    /// An RGB matrix profile as a device holds it (RGBMatrixDriver), fed game frames by the manager.
    /// </summary>
    public class RGBMatrixDriverTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance; Dispose deletes it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "RGBMatrixDriverTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;
        private readonly RGBMatrixDriver driver;

        public RGBMatrixDriverTests()
        {
            manager = new PluginManager(root);
            // The lap tracker publishes the live deltas that the LED game data reads.
            manager.EnablePlugin(typeof(PersistantTrackerPlugin));
            // The 4x4 device gives 16 pixels, which Argb reads row by row.
            driver = new RGBMatrixDriver(Path.Combine(root, "matrix.json"), DeviceKind.Matrix4x4);
        }

        public void Dispose()
        {
            driver.Dispose();
            Directory.Delete(root, true);
        }

        private void Feed(int absLevel, int drs)
        {
            var data = new GameData { OldData = new GameFrame(), NewData = new GameFrame(), GameName = "TestGame" };
            GameFrame.Set(data, nameof(GameData.GameRunning), true);
            GameFrame.Set(data.NewData, nameof(StatusDataBase.ABSLevel), absLevel);
            GameFrame.Set(data.NewData, nameof(StatusDataBase.DRSEnabled), drs);
            manager.OnDataUpdated(data);
        }

        /// <summary>
        /// Row-major, so (x 2, y 3) is index 14.
        /// </summary>
        private static int Argb(Color[] pixels, int x, int y) => pixels[y * 4 + x].ToArgb();

        [Fact]
        public void StatusEffectsPaintTheirBlocksOfTheMatrix()
        {
            // ABS paints the 2x2 top-left block; DRS, drawn over it, paints a 1x4 column at x = 2 (1-based 3).
            driver.Settings.CurrentProfile.LedContainers.Add(new AbsOnContainer { Color = Color.Red, Width = 2, Height = 2 });
            driver.Settings.CurrentProfile.LedContainers.Add(new DrsOnContainer { Color = Color.Blue, Width = 1, Height = 4, StartPositionX = 3 });

            Feed(absLevel: 2, drs: 0);
            var pixels = driver.GetResult(1, 0, Rotation.Normal);
            Assert.Equal(16, pixels.Length);
            // Red covers x and y from 0 to 1; (2, 0) and (0, 2) lie just outside.
            Assert.Equal(Color.Red.ToArgb(), Argb(pixels, 1, 1));
            Assert.Equal(Color.Black.ToArgb(), Argb(pixels, 2, 0));
            Assert.Equal(Color.Black.ToArgb(), Argb(pixels, 0, 2));

            // With ABS off its block goes black, and only the DRS column is lit.
            Feed(absLevel: 0, drs: 1);
            pixels = driver.GetResult(1, 0, Rotation.Normal);
            Assert.Equal(Color.Black.ToArgb(), Argb(pixels, 0, 0));
            // The DRS column is x = 2 in every row; (3, 3) is beside it.
            Assert.Equal(Color.Blue.ToArgb(), Argb(pixels, 2, 3));
            Assert.Equal(Color.Black.ToArgb(), Argb(pixels, 3, 3));
        }

        private sealed class DrsGroup : ConditionnalGroupContainer
        {
            /// <summary>
            /// The group is active only while the game reports DRS enabled.
            /// </summary>
            protected override bool IsActive(LedsGameData data) => data.DRSEnabled;
        }

        [Fact]
        public void ClearingGroupBlacksOutWhatLiesBeneathWhileActive()
        {
            driver.Settings.CurrentProfile.LedContainers.Add(new AbsOnContainer { Color = Color.Red, Width = 2, Height = 2 });
            var group = new DrsGroup { ClearBackgroundWhenActive = true };
            // It starts at 1-based (2, 2), which is pixel (1, 1). The group's cleared area runs
            // from the top-left corner to there.
            group.LedContainers.Add(new StaticColorContainer { Color = Color.Blue, StartPositionX = 2, StartPositionY = 2 });
            driver.Settings.CurrentProfile.LedContainers.Add(group);

            // With the group inactive, the ABS block shows through untouched.
            Feed(absLevel: 1, drs: 0);
            var pixels = driver.GetResult(1, 0, Rotation.Normal);
            Assert.Equal(Color.Red.ToArgb(), Argb(pixels, 0, 0));
            Assert.Equal(Color.Red.ToArgb(), Argb(pixels, 1, 1));

            // Active, the group blacks out its area (up to its effect's far corner) before drawing.
            Feed(absLevel: 1, drs: 1);
            pixels = driver.GetResult(1, 0, Rotation.Normal);
            Assert.Equal(Color.Black.ToArgb(), Argb(pixels, 0, 0));
            Assert.Equal(Color.Blue.ToArgb(), Argb(pixels, 1, 1));
        }

        // The matrix profile editor's actions (LedListMain). The effect list and the converter's type map come from
        // PluginFinder's DLL scan, which finds no DLL on Linux (AssemblyHelper.GetDlls lowercases the paths): the
        // tests hand in the effect type as the scan gives it on Windows.
        private Color[] Pixels()
        {
            // A frame with ABS and DRS off, so only forced or unconditional effects show.
            Feed(absLevel: 0, drs: 0);
            return driver.GetResult(1, 0, Rotation.Normal);
        }

        [Fact]
        public void AnAddedEffectShowsWhileForcedUntilForcingIsCleared()
        {
            var profile = driver.Settings.CurrentProfile;
            // Single fails unless exactly one effect was added.
            profile.AddEffect(new RGBContainerFactory { ContainerType = typeof(AbsOnContainer) });
            var abs = (AbsOnContainer)profile.LedContainers.Single();
            abs.Color = Color.Red;
            // Blinking is off, so the colour read back does not depend on when the frame is drawn.
            abs.BlinkEnabled = false;

            // Index 0 is the top-left pixel.
            Assert.Equal(Color.Black.ToArgb(), Pixels()[0].ToArgb());
            abs.ForceActive = true;
            Assert.Equal(Color.Red.ToArgb(), Pixels()[0].ToArgb());
            profile.ClearForceActive();
            Assert.Equal(Color.Black.ToArgb(), Pixels()[0].ToArgb());
        }

        [Fact]
        public void ScriptedContentPaintsTheColoursItsScriptReturnsRowByRow()
        {
            var scripted = new ScriptedContentContainer { Columns = 2, Rows = 2 };
            // Three colours for a 2x2 grid, laid out left to right, then down.
            scripted.ContentFormula.Expression = "return ['#FFFF0000', '#FF00FF00', '#FF0000FF'];";
            driver.Settings.CurrentProfile.LedContainers.Add(scripted);

            var pixels = Pixels();
            Assert.Equal(Color.Red.ToArgb(), Argb(pixels, 0, 0));
            // #FF00FF00 is Color.Lime; Color.Green is a darker shade.
            Assert.Equal(Color.Lime.ToArgb(), Argb(pixels, 1, 0));
            Assert.Equal(Color.Blue.ToArgb(), Argb(pixels, 0, 1));
            // Past the end of the script's list, the cell is black.
            Assert.Equal(Color.Black.ToArgb(), Argb(pixels, 1, 1));
        }

        [Fact]
        public void AnEffectsParentIsTheGroupHoldingIt()
        {
            // The effect header's bulk actions (select all, delete selection) act on Parent.LedContainers.
            var group = new GroupContainer();
            var child = new StaticColorContainer();
            group.LedContainers.Add(child);
            driver.Settings.CurrentProfile.LedContainers.Add(group);
            Assert.Same(group, child.Parent);
            Assert.Same(driver.Settings.CurrentProfile, group.Parent);
        }

        [Fact]
        public void ACopiedEffectIsReadBackAsItsOwnType()
        {
            // CopyLeds puts this JSON on the clipboard; PasteEffect reads it through the converter.
            LedContainerJsonConverter.ActionTypes[nameof(DrsOnContainer)] = new ActionDescriptor { ActionType = typeof(DrsOnContainer) };
            var json = new DrsOnContainer { Color = Color.Blue, Width = 3 }.ToJson(false);
            // Read as the base type, so the converter must pick the concrete type through the map
            // above.
            var pasted = Assert.IsType<DrsOnContainer>(JsonConvert.DeserializeObject<MatrixContainerBase>(json, new LedContainerJsonConverter()));
            Assert.Equal(Color.Blue.ToArgb(), pasted.Color.ToArgb());
            Assert.Equal(3, pasted.Width);
        }

        [WpfFact]
        public void IncludeProfileEffectGivesItsEditorBoundToIt()
        {
            var include = new IncludeProfileGroupContainer();
            driver.Settings.CurrentProfile.LedContainers.Add(include);
            object editor = null, boundTo = null;
            // A WPF control must be built and read on an STA thread.
            StaThread.Run(() => { var control = include.MainLedsEditor; editor = control; boundTo = control?.DataContext; });
            Assert.IsType<SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.LedIncludeProfileEditor>(editor);
            Assert.Same(include, boundTo);
        }
    }
}
