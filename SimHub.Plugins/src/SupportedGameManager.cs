using GameReaderCommon;
using GameReaderCommon.Launcher;
using SimHub.Plugins.Styles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TaltaZa;

namespace SimHub.Plugins
{
    /// <summary>
    /// Describes one supported game and its readers. When the game is chosen, Activate creates the
    /// game manager of the current reader, set up from the user's settings, as Instance.
    /// </summary>
    public class SupportedGameManager : INotifyPropertyChanged, IGameManagerDiscovery, ILauncherInfos
    {
        private string code;
        private string name;
        private bool isEditing;
        private ILauncher launcher;
        private IGameManager instance;
        private SupportedGameSettings gameSettings;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Readers stays empty, so CurrentReader is null until readers are added.
        /// </summary>
        public SupportedGameManager()
        {
        }

        /// <summary>
        /// The reader built from these arguments becomes the first of Readers, with the game code
        /// as sub code; comments names it and otherComments describes it.
        /// </summary>
        public SupportedGameManager(string code, string name, Func<Type> readerType, string helpPath = null, int defaultUdpPort = 0, int defaultUdpForwardPort = 0,
            string steamId = null, double minimumTyreWear = 0, string otherComments = null, bool forceSteamStartup = false,
            Dictionary<string, SteamStartupOption> startupOptions = null, string additionalAppExePath = null, GameFamily gameFamily = GameFamily.Racing,
            Func<Process, bool> additionalVerificationProcessCheck = null, string verificationProcessFolderName = null, string comments = null,
            string epicLauncherStartupUrl = null, GameFeatures gameFeatures = GameFeatures.None, string windowsStartAppId = null, bool askForUdpPortOnStart = false,
            string verificationProcessAppName = null, string additionalUdpStartArgs = null, string configurationInformation = null, string defaultTargetIP = null,
            string customField = null, string targetIPDescriptionComment = null, bool checkUDPConflicts = true)
        {
            Code = code;
            Name = name;
            ReaderType = readerType;
            HelpPath = helpPath;
            SteamId = steamId;
            MinimumTyreWear = minimumTyreWear;
            ForceSteamStartup = forceSteamStartup;
            SteamStartupOptions = startupOptions;
            AdditionalAppExePath = additionalAppExePath;
            GameFamily = gameFamily;
            AdditionalVerificationProcessCheck = additionalVerificationProcessCheck;
            VerificationProcessFolderName = verificationProcessFolderName;
            EpicLauncherStartupUrl = epicLauncherStartupUrl;
            GameFeatures = gameFeatures;
            WindowsStartAppId = windowsStartAppId;
            AskForUdpPortOnStart = askForUdpPortOnStart;
            VerificationProcessAppName = verificationProcessAppName;
            AdditionalUdpStartArgs = additionalUdpStartArgs;
            // Its sub code equals Code, so Activate passes it on only when ForceSubcode is set.
            // IPAddress.Parse throws on a malformed defaultTargetIP, which makes construction
            // fail.
            Readers.Add(new SupportedGameManagerGameReader
            {
                SubCode = code,
                ReaderName = comments ?? "Default",
                TypeFactory = readerType,
                HelpPath = helpPath,
                DefaultUdpPort = defaultUdpPort,
                DefaultUdpForwardPort = defaultUdpForwardPort,
                CheckUDPConflicts = checkUDPConflicts,
                Comments = otherComments,
                ConfigurationInformation = configurationInformation,
                HasTargetIP = defaultTargetIP != null,
                DefaultTargetIP = defaultTargetIP != null ? IPAddress.Parse(defaultTargetIP) : null,
                TargetIPDescriptionComment = targetIPDescriptionComment,
                CustomField = customField
            });
        }

        public virtual string Code
        {
            get => code;
            set { code = value; RaisePropertyChanged(nameof(Code)); }
        }

        public virtual string Name
        {
            get => name;
            set { name = value; RaisePropertyChanged(nameof(Name)); }
        }

        public Func<Type> ReaderType { get; }

        public string HelpPath { get; }

        public string SteamId { get; set; }

        public string StoreId { get; set; }

        public double MinimumTyreWear { get; set; }

        public GameFamily GameFamily { get; set; }

        public GameFeatures GameFeatures { get; set; }

        public bool ForceSteamStartup { get; }

        public Dictionary<string, SteamStartupOption> SteamStartupOptions { get; }

        public string AdditionalAppExePath { get; }

        public string EpicLauncherStartupUrl { get; }

        public string WindowsStartAppId { get; }

        public bool AskForUdpPortOnStart { get; }

        /// <summary>
        /// Start arguments; {udpport} stands for the current reader's UDP port.
        /// </summary>
        public string AdditionalUdpStartArgs { get; }

        public Func<Process, bool> AdditionalVerificationProcessCheck { get; }

        public string VerificationProcessFolderName { get; }

        public string VerificationProcessAppName { get; }

        public string DetectedInstallPath { get; set; }

        /// <summary>
        /// Logo file name to use instead of the game code.
        /// </summary>
        public string LogoOverride { get; set; }

        public List<SupportedGameManagerGameReader> Readers { get; set; } = new List<SupportedGameManagerGameReader>();

        /// <summary>
        /// The reader the user chose (kept in the game settings by sub code), else the first one.
        /// </summary>
        public SupportedGameManagerGameReader CurrentReader
        {
            get
            {
                // Falls back to the first reader when no sub code is saved or the saved one
                // matches none; the result is null only when Readers is empty. Owner is set on
                // each read, so readers added later get it too.
                var reader = Readers.FirstOrDefault(i => i.SubCode == GameSettings.CurrentReaderSubCode) ?? Readers.FirstOrDefault();
                if (reader != null)
                {
                    reader.Owner = this;
                }
                return reader;
            }
            set
            {
                // Only the sub code changes here; SaveSettings writes it to disk.
                GameSettings.CurrentReaderSubCode = value?.SubCode;
                RaisePropertyChanged(nameof(CurrentReader));
            }
        }

        public virtual IGameManager Instance => instance;

        public bool IsActive => instance != null;

        public bool IsEditing
        {
            get => isEditing;
            set
            {
                if (isEditing == value) return;
                isEditing = value;
                RaisePropertyChanged(nameof(IsEditing));
            }
        }

        public bool IsShown
        {
            get => GameSettings.IsShown;
            set
            {
                // IsShown lives in the game settings. IsHidden is derived from it, so both notices
                // are raised.
                if (GameSettings.IsShown == value) return;
                GameSettings.IsShown = value;
                RaisePropertyChanged(nameof(IsShown));
                RaisePropertyChanged(nameof(IsHidden));
            }
        }

        public bool IsHidden
        {
            get => !IsShown;
            set => IsShown = !value;
        }

        public virtual bool IsShortcutOnly => false;

        public virtual bool AutomaticSwitchingAllowed => true;

        /// <summary>
        /// An empty array while no instance is active.
        /// </summary>
        public virtual string[] ProcessNames => instance?.GetProcesseNames()?.ToArray() ?? new string[0];

        public virtual bool ShowTelemetryUI() => true;

        public virtual IEnumerable<SHTabItem> GetConfigTabs()
        {
            yield break;
        }

        public virtual string LogoPath
        {
            get
            {
                var path = @"GamesLogos\" + (LogoOverride ?? Code) + ".png";
                // The path is relative to the working directory, and nopicture.png is used when
                // the game has no logo. GetFullPath matters because the Uri in Thumbnail needs an
                // absolute path.
                return Path.GetFullPath(File.Exists(path) ? path : @"GamesLogos\nopicture.png");
            }
        }

        public ImageSource Thumbnail
        {
            get
            {
                var path = LogoPath;
                if (!File.Exists(path)) return null;
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole file at EndInit, so the file is not kept open. Freeze
                // makes the image usable from other threads. Each read makes a new image.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(path);
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        public SupportedGameSettings GameSettings
        {
            get
            {
                if (gameSettings == null)
                {
                    // Loaded on first use from a path built from Code, so Code must be set before
                    // then; later changes to Code do not reload it. A null result gives fresh
                    // defaults.
                    gameSettings = GetSettingsPath().FromJsonFileOrDefault<SupportedGameSettings>() ?? new SupportedGameSettings();
                }
                return gameSettings;
            }
        }

        public void SaveSettings()
        {
            GameSettings.ToJsonFile(GetSettingsPath());
        }

        private string GetSettingsPath() => @"PluginsData\" + Code + @"\SupportedGameSettings.json";

        public ILauncher Launcher
        {
            // Created on first use from GameSettings.LauncherSetting.
            get => launcher ?? (launcher = CreateLauncher());
            set
            {
                launcher = value;
                RaisePropertyChanged(nameof(Launcher));
            }
        }

        public virtual ILauncher CreateLauncher()
        {
            var l = new DefaultGameLauncher();
            l.SetLauncherInfos(this);
            l.LoadSettings(GameSettings.LauncherSetting);
            return l;
        }

        public string DefaultStartupCommand
        {
            get
            {
                var steam = SteamId != null ? "steam://rungameid/" + SteamId : null;
                if (ForceSteamStartup && steam != null) return steam;
                return AdditionalAppExePath ?? steam ?? EpicLauncherStartupUrl ?? (WindowsStartAppId != null ? @"shell:AppsFolder\" + WindowsStartAppId : null);
            }
        }

        /// <summary>
        /// "-port {udpport}" with port 20777 gives "-port 20777", and with no current reader the
        /// port is 0. The result is null when there are no arguments.
        /// </summary>
        public string SteamArguments => AdditionalUdpStartArgs?.Replace("{udpport}", (CurrentReader?.CurrentUdpPort ?? 0).ToString());

        /// <summary>
        /// The plain game manager of the reader's type; subclasses give their own. Null when the
        /// reader's type isn't here (looked up by name in a DLL that is missing).
        /// </summary>
        public virtual IGameManager CreateReader(SupportedGameManagerGameReader reader)
        {
            var type = reader.Type;
            // Activator needs a public parameterless constructor on the reader's type.
            return type == null ? null : (IGameManager)Activator.CreateInstance(type);
        }

        /// <summary>
        /// Creates the game manager of the current reader as Instance, named after this game and set
        /// to the reader's ports, forward targets and target IP; null when the reader can't be made.
        /// </summary>
        public IGameManager Activate()
        {
            // Any running instance is stopped first, so at most one exists. If the new one cannot
            // be made, Instance stays null.
            Deactivate();
            var reader = CurrentReader;
            var manager = CreateReader(reader);
            if (manager == null)
            {
                return null;
            }
            manager.SetGameName(Code);
            // The sub code is passed when it is forced, or when it differs from Code (ignoring
            // case) and is not ignored.
            if (reader.ForceSubcode || (!reader.IgnoreSubCode && !string.Equals(reader.SubCode, Code, StringComparison.InvariantCultureIgnoreCase)))
            {
                manager.SetReaderSubCode(reader.SubCode);
            }
            manager.SetGameFamily(GameFamily);
            manager.GameFeatures = GameFeatures;
            manager.GameDisplayName = Name;
            manager.MinimumTyreWear = MinimumTyreWear;
            manager.DetectedInstallPath = DetectedInstallPath;
            // The target IP and UDP port are set only when the reader has one, here meaning a port
            // above 0. Otherwise the manager keeps its own default.
            if (manager is ITargetIPGame targetIPGame && reader.CurrentTargetIP != null)
            {
                targetIPGame.TargetIP = reader.CurrentTargetIP;
            }
            if (manager is IUDPGame udpGame && reader.CurrentUdpPort > 0)
            {
                udpGame.UDPPort = reader.CurrentUdpPort;
            }
            if (manager is IUDPForward udpForward)
            {
                var targets = new List<IPEndPoint>();
                // The main forward target goes first, then the extra redirects. Entries with port
                // 0 or an address that does not parse are skipped.
                if (reader.CurrentUdpForwardPort > 0)
                {
                    targets.Add(new IPEndPoint(reader.CurrentUdpForwardIpAddress, reader.CurrentUdpForwardPort));
                }
                targets.AddRange(reader.GameSettings.AddictionnalUDPRedirects
                    .Where(i => i.UDPForwardPort > 0 && IPAddress.TryParse(i.UDPForwardIpAddress, out _))
                    .Select(i => new IPEndPoint(IPAddress.Parse(i.UDPForwardIpAddress), i.UDPForwardPort)));
                // Assigned even when empty, which leaves the manager with no forward targets.
                udpForward.UDPForwardTargets = targets;
            }
            instance = manager;
            // Recorded only in memory until SaveSettings writes it.
            GameSettings.LastActivations.Add(DateTime.Now);
            RaisePropertyChanged(nameof(Instance));
            RaisePropertyChanged(nameof(IsActive));
            // ProcessNames is read from the instance, so it changes with it.
            RaisePropertyChanged(nameof(ProcessNames));
            return manager;
        }

        /// <summary>
        /// Stops and drops Instance.
        /// </summary>
        public void Deactivate()
        {
            if (instance == null) return;
            // The old manager is stopped before it is dropped.
            instance.Stop();
            instance = null;
            RaisePropertyChanged(nameof(Instance));
            RaisePropertyChanged(nameof(IsActive));
        }

        /// <summary>
        /// The event carries the given sender, which need not be this object.
        /// </summary>
        public void RaisePropertyChanged(object sender, string propertyName)
        {
            PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }

        public void RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(this, propertyName);
        }

        public override string ToString() => Name;
    }

    public static class SupportedGameManagerExtensions
    {
        /// <summary>
        /// The game's logo; null for no game.
        /// </summary>
        public static ImageSource GameIcon(this SupportedGameManager manager) => manager?.Thumbnail;
    }
}
