using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using SimHub.Licensing;
using SimHub.Plugins;
using SimHub.Plugins.Styles;
using SimHubWPF.Controls;
using SimHubWPF.Properties;
using TaltaZa;

namespace SimHubWPF
{
    /// <summary>
    /// The program's start without its window: creates the one PluginManager, fills the game list through
    /// GameRegistry, keeps the plugin activations, makes the game of the settings current, hands the licence
    /// manager its store and dialogs, lets the manager find and start the plugins, and at exit ends the plugins
    /// and saves the settings.
    /// </summary>
    public class ProgramStart
    {
        private readonly string root;

        public ProgramStart(IToastManager toastManager, string root = "PluginsData")
        {
            this.root = root;
            SettingsEx.Root = root;
            PluginManager = new PluginManager(root) { ToastManager = toastManager };
            Settings = ContextSettingsPath.FromJsonFileOrDefault<ContextSettings>() ?? new ContextSettings();
            PluginActivations = ActivationsPath.FromJsonFileOrDefault<List<PluginActivation>>() ?? new List<PluginActivation>();
            PluginManager.IsPluginEnabled = IsPluginEnabled;
            PluginManager.PluginEnabled += (s, type) =>
            {
                var activation = PluginActivations.FirstOrDefault(i => i.ClassName == type.FullName);
                if (activation != null) activation.IsEnabled = true;
            };
        }

        public PluginManager PluginManager { get; }

        public ContextSettings Settings { get; }

        /// <summary>One entry a plugin type found, with the user's choice (enabled, shown in the main menu).</summary>
        public List<PluginActivation> PluginActivations { get; }

        private string ContextSettingsPath => PluginManager.GetCommonStoragePath("ContextSettings.json");

        private string ActivationsPath => PluginManager.GetCommonStoragePath("PluginActivations.json");

        /// <summary>The licence keys the user installed, as a JSON list.</summary>
        private string LicencesPath => PluginManager.GetCommonStoragePath("Licences.json");

        /// <summary>Registers the supported games once (GameRegistry adds every game again on a second call).</summary>
        public void LoadGames()
        {
            if (Configuration.Games.Count == 0)
            {
                GameRegistry.LoadReaders();
                Configuration.LoadCustomAndExternalGames();
            }
        }

        /// <summary>
        /// Makes the start game current and hands the licence manager its store and dialogs (the plugins read
        /// the game and their licences in Init), builds an activation for each plugin type PluginFinder finds
        /// (a new one is enabled unless marked NoAutoEnablePlugin), then has the manager start those enabled
        /// and allowed.
        /// </summary>
        public void LoadPlugins()
        {
            SetGame(GetStartGame());
            GlobalLicenseManager.SetStorage(
                () => (LicencesPath.FromJsonFileOrDefault<List<string>>() ?? new List<string>()).Select(i => new Licence(i)).ToList(),
                licences => licences.Select(i => i.GrantedLicenseKey()).ToList().ToJsonFile(LicencesPath),
                AddLicenceFromFile,
                owner => new LicenceInfoListDialog().ShowDialogWindowAsync(owner));
            var types = PluginFinder.GetCorePlugins().Concat(PluginFinder.GetMainMenuPlugins()).Concat(PluginFinder.GetUserPlugins()).Distinct();
            foreach (var type in types)
            {
                var activation = PluginActivations.FirstOrDefault(i => i.ClassName == type.FullName);
                if (activation == null)
                {
                    activation = new PluginActivation
                    {
                        ClassName = type.FullName,
                        IsEnabled = !type.GetCustomAttributes(typeof(NoAutoEnablePluginAttribute), true).Any()
                    };
                    PluginActivations.Add(activation);
                }
                activation.Type = type;
                activation.Name = PluginFinder.GetTranslatableName(type);
                activation.Author = PluginFinder.GetAuthor(type);
                activation.Description = PluginFinder.GetTranslatableDescription(type);
                activation.IsCertified = PluginFinder.IsCertified(type);
                activation.IsAddon = PluginFinder.IsAddon(type);
                activation.IsBeta = PluginFinder.IsBeta(type);
                activation.AddOnInfoUrl = PluginFinder.GetAddonInfoUrl(type);
                activation.ShowInMainMenuDefault = activation.CanToggleMainMenu;
                activation.AllowNonCertified = Settings.AllowNonCertifiedPlugins;
            }
            PluginManager.LoadPlugins();
        }

        /// <summary>
        /// Reads a picked licence file and shows what it holds; confirmed, the licence is added. A refused
        /// licence is shown with the licensing part's message and nothing is added.
        /// </summary>
        private static async Task AddLicenceFromFile(FrameworkElement owner)
        {
            var dialog = new SHOpenFileDialog("AddLicence");
            if (dialog.ShowDialog() != true) return;
            var key = File.ReadAllText(dialog.FileName);
            LicenceInfo info;
            try
            {
                info = GlobalLicenseManager.GetLicenceInfos(key);
            }
            catch (Exception e)
            {
                await SHMessageBox.Show(owner, e.Message);
                return;
            }
            if (info != null && await new LicenceInfosDialog { LicenceInfo = info }.ShowDialogWindowAsync(owner) == System.Windows.Forms.DialogResult.OK)
            {
                GlobalLicenseManager.AddLicence(key);
            }
        }

        private bool IsPluginEnabled(Type type)
        {
            var activation = PluginActivations.FirstOrDefault(i => i.ClassName == type.FullName);
            return activation != null && activation.IsEnabled && activation.Allowed;
        }

        /// <summary>The game of the settings (LastGame), else the first shown game.</summary>
        public SupportedGameManager GetStartGame()
        {
            return Configuration.Games.FirstOrDefault(i => i.Code == Settings.LastGame)
                ?? Configuration.Games.FirstOrDefault(i => i.IsShown)
                ?? Configuration.Games.FirstOrDefault();
        }

        /// <summary>Makes the game current in the manager (its reader starts) and keeps the current game as the game of the settings.</summary>
        public void SetGame(SupportedGameManager game)
        {
            PluginManager.SetCurrentGame(game);
            Settings.LastGame = PluginManager.GameDescription?.Code ?? "";
            SaveSettings();
        }

        public void SaveSettings()
        {
            Settings.ToJsonFile(ContextSettingsPath);
            PluginActivations.ToJsonFile(ActivationsPath);
            PluginActivations.ForEach(i => i.CleanDirty());
        }

        /// <summary>At exit: the manager ends the plugins and saves its settings, then the program's and each game's settings are saved.</summary>
        public void End()
        {
            PluginManager.End();
            SaveSettings();
            foreach (var game in Configuration.Games)
            {
                game.SaveSettings();
            }
        }
    }
}
