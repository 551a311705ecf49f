/*
 * Builds the program's start-up object on a fresh temporary folder and checks what it produces:
 * the game list, which plugins run under the saved activations, the start game, the settings panel
 * and main menu, the kiosk lock, and what is written back at exit. Every test goes through Start,
 * which removes leftover event hooks, sets the non-certified choice, loads the games, adds a test
 * game if it is missing, makes that game the last one and then loads plugins. Because of that
 * order, plugins start with the test game current. The game list and the licence manager are
 * static, so their state carries over between starts and between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameReaderCommon;
using SimHub.Licensing;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.ShakeItWind;
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;
using SimHubWPF;
using TaltaZa;
using Xunit;

namespace SimHub.Tests.SimHubWPF
{
    /// <summary>A user plugin as the program finds it in the program folder: it records each update.</summary>
    public class StartRecordingPlugin : IDataPlugin
    {
        public PluginManager PluginManager { get; set; }
        /// <summary>
        /// Each DataUpdate call appends its GameData here, so a test can count how many updates
        /// reached the plugin.
        /// </summary>
        public readonly List<GameData> Updates = new List<GameData>();

        public void Init(PluginManager pluginManager)
        {
        }

        public void End(PluginManager pluginManager)
        {
        }

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            Updates.Add(data);
        }
    }

    /// <summary>A plugin that asks the current game's manager for high precision in Init, as the motion plugin does.</summary>
    public class StartGameReadingPlugin : IPlugin
    {
        public PluginManager PluginManager { get; set; }

        public void Init(PluginManager pluginManager)
        {
            // This runs when the plugin starts. If no game were current at that point, it would
            // dereference a null manager.
            pluginManager.GameManager.SetHighPrecision();
        }

        public void End(PluginManager pluginManager)
        {
        }
    }

    /// <summary>
    /// A registered game that runs under Mono: a real game's manager loads its car settings through WPF's
    /// dispatcher when it is named (not under Mono), so this one's manager skips that and reads nothing.
    /// </summary>
    public class StartTestGameManager : global::GRallyReader.GRallyManager, IGameManager
    {
        /// <summary>
        /// This hides the base SetGameName with an empty body. Because the class lists IGameManager
        /// again, calls made through the interface reach this method and not the base one.
        /// </summary>
        public new void SetGameName(string gameName)
        {
        }

        /// <summary>
        /// The body is empty, so starting this manager reads nothing.
        /// </summary>
        public override void Start()
        {
        }
    }

    /// <summary>A user plugin with a settings screen (none is built here).</summary>
    public class StartSettingsPlugin : IWPFSettings
    {
        public PluginManager PluginManager { get; set; }

        public void Init(PluginManager pluginManager)
        {
        }

        public void End(PluginManager pluginManager)
        {
        }

        /// <summary>
        /// Returning null means no control is ever built. The menu test only needs the interface to
        /// be present.
        /// </summary>
        public System.Windows.Controls.Control GetWPFSettingsControl(PluginManager pluginManager) => null;
    }

    public class ProgramStartTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own root folder and
        /// its own saved files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "ProgramStartTests" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // This removes everything the starts wrote under root. A file written outside root is
            // deleted by the test that wrote it.
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Under Mono, profile settings that earlier tests made stay hooked to the plugin events through the
        /// WeakEventManager run-time stand-in until they are collected, and their handlers need WPF's Application:
        /// a program starts with none of them, so they are taken off before this start raises the events.
        /// </summary>
        private static void DropEarlierTestsWeakHooks()
        {
            // Outside Mono, no handler is removed.
            if (Type.GetType("Mono.Runtime") == null) return;
            // Only private instance fields that hold a delegate are rewritten; all other fields
            // are skipped.
            foreach (var field in typeof(PluginManagerEvents).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (!(field.GetValue(PluginManagerEvents.Instance) is Delegate handlers)) continue;
                // A handler is kept unless its target's declaring type is the generic
                // WeakEventManager with two type parameters, which reflection names with the `2
                // suffix.
                var kept = handlers.GetInvocationList().Where(h => h.Target?.GetType().DeclaringType?.Name != "WeakEventManager`2");
                // Combining an empty array gives null, which leaves that event with no handlers at
                // all.
                field.SetValue(PluginManagerEvents.Instance, Delegate.Combine(kept.ToArray()));
            }
        }

        private ProgramStart Start(bool allowNonCertified)
        {
            var start = new ProgramStart(null, root);
            // This has to run before LoadGames and LoadPlugins, because those calls raise the
            // events.
            DropEarlierTestsWeakHooks();
            start.Settings.AllowNonCertifiedPlugins = allowNonCertified;
            start.LoadGames();
            // Configuration.Games is static and outlives each start, so the test game is added
            // only once. Its factory supplies the manager type that is used when the game is
            // chosen.
            if (!Configuration.Games.Any(i => i.Code == "StartTestGame"))
                Configuration.Games.Add(new SupportedGameManager("StartTestGame", "Start test game", () => typeof(StartTestGameManager)));
            // Making the test game the last game makes it the start game, so LoadPlugins runs with
            // a manager that works here.
            start.Settings.LastGame = "StartTestGame";
            // Plugins load after the game is set, so a plugin's Init can already use the current
            // game's manager.
            start.LoadPlugins();
            return start;
        }

        [Fact]
        public void StartFillsTheGameListAndAStartedPluginGetsTheData()
        {
            var start = Start(true);

            var codes = Configuration.Games.Select(i => i.Code).ToList();
            Assert.Contains("AssettoCorsa", codes);
            Assert.Contains("AssettoCorsaCompetizione", codes);
            Assert.Contains("PCars2", codes);
            // Codes stay unique even though the static list has already been loaded by earlier
            // starts.
            Assert.Equal(codes.Count, codes.Distinct().Count());

            // PluginFinder finds no DLL on Linux (AssemblyHelper.GetDlls lowercases the paths), so the
            // plugin is started as LoadPlugins starts each found type.
            start.PluginManager.EnablePlugin(typeof(StartRecordingPlugin));
            var plugin = start.PluginManager.GetPlugin<StartRecordingPlugin>();
            // One update sent through the manager's data path must reach the enabled plugin
            // exactly once.
            start.PluginManager.OnDataUpdated(new GameData());
            Assert.Single(plugin.Updates);

            // End writes the activations and the manager settings to the common storage path that
            // the next two asserts look up.
            start.End();
            Assert.True(File.Exists(start.PluginManager.GetCommonStoragePath("PluginActivations.json")));
            Assert.True(File.Exists(start.PluginManager.GetCommonStoragePath("PluginManagerSettings.json")));
        }

        [Fact]
        public void ManagerAsksTheSavedActivationsWhetherAPluginRuns()
        {
            // The activations file is written before the start, so the start reads it as saved
            // state.
            Directory.CreateDirectory(Path.Combine(root, "Common"));
            new List<PluginActivation>
            {
                // Activations are matched by the type's full name. This one is saved as off.
                new PluginActivation { ClassName = typeof(StartRecordingPlugin).FullName, IsEnabled = false },
                new PluginActivation { ClassName = typeof(ProgramStartTests).FullName, IsEnabled = true }
            }.ToJsonFile(Path.Combine(root, "Common", "PluginActivations.json"));

            // With false here, a non-certified plugin can run only if its own activation allows
            // it.
            var start = Start(false);
            var isEnabled = start.PluginManager.IsPluginEnabled;

            Assert.False(isEnabled(typeof(StartRecordingPlugin)));
            // Enabled, but neither certified nor allowed by the user.
            Assert.False(isEnabled(typeof(ProgramStartTests)));
            // Index 1 is the second saved entry, the one for ProgramStartTests, so the list keeps
            // the file's order.
            start.PluginActivations[1].AllowNonCertified = true;
            Assert.True(isEnabled(typeof(ProgramStartTests)));
            // A type with no activation does not run.
            Assert.False(isEnabled(typeof(string)));
        }

        [Fact]
        public void GameOfTheSettingsIsTheStartGame()
        {
            var start = Start(true);
            // LastGame is changed after the start has finished, so GetStartGame must read the
            // settings at call time.
            start.Settings.LastGame = "PCars2";

            Assert.Equal("PCars2", start.GetStartGame().Code);
        }

        /// <summary>
        /// A start with the saved activation of a plugin that is off; PluginFinder finds no DLL on Linux, so the
        /// activation is given its type and the non-certified choice as LoadPlugins gives each found type.
        /// </summary>
        private ProgramStart StartWithActivationOff(Type type)
        {
            Directory.CreateDirectory(Path.Combine(root, "Common"));
            new List<PluginActivation> { new PluginActivation { ClassName = type.FullName } }.ToJsonFile(Path.Combine(root, "Common", "PluginActivations.json"));
            var start = Start(true);
            start.PluginActivations[0].Type = type;
            start.PluginActivations[0].AllowNonCertified = true;
            return start;
        }

        [Fact]
        public void APluginSwitchedOnInTheSettingsPanelStartsAndStaysOn()
        {
            var start = StartWithActivationOff(typeof(StartRecordingPlugin));
            // The panel model is built before the flag changes, so it is in place to react to the
            // change.
            var panel = new global::SimHubWPF.Controls.SettingsPanelModel(start);

            // Only the flag is switched here. No EnablePlugin call is made, yet the next assert
            // expects a running plugin.
            start.PluginActivations[0].IsEnabled = true;

            Assert.NotNull(start.PluginManager.GetPlugin<StartRecordingPlugin>());
            // A second start on the same root reads the saved file. End was never called, so the
            // flag must have been saved when it changed.
            Assert.True(Start(true).PluginActivations.Single().IsEnabled);
        }

        [Fact]
        public void APluginEnabledThroughTheManagerStaysOn()
        {
            var start = StartWithActivationOff(typeof(StartRecordingPlugin));

            // Enabling through the manager must also turn the activation on. End then saves it,
            // and the next start reads it back.
            start.PluginManager.EnablePlugin(typeof(StartRecordingPlugin));
            start.End();

            Assert.True(Start(true).PluginActivations.Single().IsEnabled);
        }

        [Fact]
        public void APluginWithASettingsScreenIsInTheMenuUnlessHidden()
        {
            var start = StartWithActivationOff(typeof(StartSettingsPlugin));
            start.PluginManager.EnablePlugin(typeof(StartSettingsPlugin));
            var plugin = start.PluginManager.GetPlugin<StartSettingsPlugin>();
            var model = new MainModel(start);

            // A running plugin with a settings screen is listed by default. Clearing
            // ShowInMainMenu removes it on the next call.
            Assert.Contains(plugin, model.GetMenuPlugins());
            start.PluginActivations[0].ShowInMainMenu = false;
            Assert.DoesNotContain(plugin, model.GetMenuPlugins());
        }

        [Fact]
        public void TheKioskLocksAndUnlocksWithNoPasswordSet()
        {
            var model = new MainModel(Start(true));

            // No password is set here. The asserts below show that only the empty string then
            // unlocks the lock.
            model.LockKiosk();
            Assert.True(model.IsKioskLockActive);
            Assert.False(model.UnlockKiosk("guess"));
            Assert.True(model.UnlockKiosk(""));
            Assert.False(model.IsKioskLockActive);
        }

        [Fact]
        public void AGamesShownFlagSurvivesARestart()
        {
            // This path is relative, so the file ends up in the process's current folder and not
            // under root. That is why it is deleted here by hand.
            var file = @"PluginsData\PCars2\SupportedGameSettings.json";
            try
            {
                var start = Start(true);
                // The flag is set on the shared static entry, which the next End saves.
                Configuration.Games.First(i => i.Code == "PCars2").IsShown = false;
                start.End();
                // Clearing the static list makes the next start rebuild every game, so the flag
                // can only come back from the saved file.
                Configuration.Games.Clear();
                Start(true);

                Assert.False(Configuration.Games.First(i => i.Code == "PCars2").IsShown);
            }
            finally
            {
                // The shared entry is restored because the list outlives this test.
                Configuration.Games.First(i => i.Code == "PCars2").IsShown = true;
                File.Delete(file);
            }
        }

        [Fact]
        public void ChoosingAGameWhoseReaderIsMissingLeavesTheCurrentGame()
        {
            var start = Start(true);
            var current = new SupportedGameManager { Code = "AssettoCorsa" };
            // The current game is set through reflection to a known object, so Assert.Same can
            // check later that it was kept.
            typeof(PluginManager).GetProperty(nameof(PluginManager.GameDescription)).SetValue(start.PluginManager, current);

            // The asserts show that choosing this game leaves both the manager's game and the
            // saved LastGame unchanged.
            start.SetGame(Configuration.Games.First(i => i.Code == "eXpanSIM"));

            Assert.Same(current, start.PluginManager.GameDescription);
            Assert.Equal("AssettoCorsa", start.Settings.LastGame);
        }

        [Fact]
        public void StartGameIsCurrentWhenThePluginsStart()
        {
            var start = Start(true);

            Assert.Equal("StartTestGame", start.PluginManager.GameDescription.Code);
            // Enabling the plugin runs its Init, which calls SetHighPrecision on the current
            // manager. The plugin object is then looked up.
            start.PluginManager.EnablePlugin(typeof(StartGameReadingPlugin));
            Assert.NotNull(start.PluginManager.GetPlugin<StartGameReadingPlugin>());
        }

        [Fact]
        public void PluginSettingsAreSavedAtExit()
        {
            var start = Start(true);
            // The plugin is enabled by hand in both starts, so its settings are loaded each time.
            start.PluginManager.EnablePlugin(typeof(ShakeItWindPlugin));
            start.PluginManager.GetPlugin<ShakeItWindPlugin>().Settings.AddProfile(new WindProfile { Name = "Kept at exit" });
            // End saves the plugin's settings, and the second start on the same root loads them
            // back.
            start.End();

            start = Start(true);
            start.PluginManager.EnablePlugin(typeof(ShakeItWindPlugin));
            Assert.Contains(start.PluginManager.GetPlugin<ShakeItWindPlugin>().Settings.Profiles, p => p.Name == "Kept at exit");
        }

        [Fact]
        public void StoredLicencesAreCheckedAtStartAndWrittenBack()
        {
            // A made-up key: no licence verifies here, so it is refused and the start goes on.
            var store = Path.Combine(root, "Common", "Licences.json");
            Directory.CreateDirectory(Path.GetDirectoryName(store));
            // The store is a JSON list of licence strings, kept in the common folder under root.
            new List<string> { "<response><licence id=\"0f8fad5b-d9cb-469f-a165-70867728950e\" name=\"Tester\" keyVersion=\"2\" features=\"Base,Motion\" /></response>" }.ToJsonFile(store);

            var start = Start(true);

            // The refused licence grants nothing and is not listed, yet the start still reaches a
            // game manager.
            Assert.False(GlobalLicenseManager.HasBaseLicense);
            Assert.Empty(GlobalLicenseManager.GetLicenceInfos());
            Assert.NotNull(start.PluginManager.GameManager);
            // Removing an id that matches nothing is followed by reading the store, which is found
            // to hold no entries. So the refused licence was not kept in what was written.
            GlobalLicenseManager.RemoveLicence("none");
            Assert.Empty(store.FromJsonFile<List<string>>());
        }
    }
}
