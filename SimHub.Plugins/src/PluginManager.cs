using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GameReaderCommon;
using TaltaZa;

namespace SimHub.Plugins
{
    /// <summary>
    /// The one manager of the program: it holds the plugins, the property tree, the actions, events
    /// and inputs with their mappings, and hands each update of the current game to the data plugins.
    /// The program's start creates it.
    /// </summary>
    public partial class PluginManager
    {
        public delegate void DataUpdatedHandler(ref GameData data, PluginManager manager);

        public delegate void GameStateChangedHandler(bool running, PluginManager manager);

        public delegate void SessionRestartHandler(PluginManager manager);

        public delegate void EventTriggeredHandler(PluginManager source, string eventname);

        /// <summary>
        /// Returns true when the input is consumed and must not run its mappings.
        /// </summary>
        public delegate bool InputTriggeredHandler(string input, PressType pressType);

        /// <summary>
        /// An input held at least this long counts as a long press when released.
        /// </summary>
        private static readonly TimeSpan LongPressDuration = TimeSpan.FromMilliseconds(500);

        private readonly List<PluginInstance> plugins = new List<PluginInstance>();
        private readonly Dictionary<string, DateTime> pressedInputs = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, RegisteredAxis> registeredAxis = new Dictionary<string, RegisteredAxis>(StringComparer.OrdinalIgnoreCase);
        private readonly string storageRoot;

        public static PluginManager Instance { get; private set; }

        public static PluginManager GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Raised after each update has been handed to the data plugins, for listeners that are not plugins.
        /// </summary>
        public static event DataUpdatedHandler SDataUpdated;

        public event DataUpdatedHandler DataUpdated;

        public event GameStateChangedHandler GameStateChanged;

        public event SessionRestartHandler SessionRestart;

        public event EventTriggeredHandler EventTriggered;

        public event InputTriggeredHandler InputTriggered;

        public event EventHandler InputMappingsChanged;

        public event EventHandler<PluginMessageEventArgs> MessageChanged;

        public event EventHandler<EventMessageEventArgs> EventMessageChanged;

        public event EventHandler PreApplicationExit;

        public event EventHandler ApplicationExit;

        /// <summary>
        /// Asks the main window to show the screen of a plugin.
        /// </summary>
        public event EventHandler<IPlugin> PluginUIRequested;

        /// <summary>
        /// Asks the program to close (the argument tells whether it restarts).
        /// </summary>
        public event EventHandler<bool> ApplicationExitRequested;

        /// <summary>
        /// Asks the program to start the current game.
        /// </summary>
        public event EventHandler GameStartRequested;

        /// <summary>
        /// Raised when EnablePlugin has started a plugin, so that the program marks it enabled for the next starts.
        /// </summary>
        public event EventHandler<Type> PluginEnabled;

        /// <summary>
        /// When set, sees each input first: an input it returns true for runs no mapping.
        /// </summary>
        public InputTriggeredHandler InputFilter { get; set; }

        /// <summary>
        /// Tells whether a plugin type is enabled; the program sets it from its plugin activations.
        /// Unset, every plugin is enabled but those marked NoAutoEnablePlugin.
        /// </summary>
        public Func<Type, bool> IsPluginEnabled { get; set; }

        public PluginManagerSettings Settings { get; private set; }

        public IToastManager ToastManager { get; set; }

        public Dictionary<string, PropertyEntry> GeneratedProperties { get; } = new Dictionary<string, PropertyEntry>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, GeneratedAction> GeneratedActions { get; } = new Dictionary<string, GeneratedAction>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, PluginEvent> GeneratedEvents { get; } = new Dictionary<string, PluginEvent>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, Type> GeneratedInputs { get; } = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        public SupportedGameManager GameDescription { get; private set; }

        public IGameManager GameManager { get; private set; }

        public string GameName => GameDescription?.Code;

        public GameFamily GameFamily => GameDescription?.GameFamily ?? GameFamily.Racing;

        public GameData LastData { get; private set; }

        public GameData Status => LastData ?? new GameData();

        public StatusDataBase NewData => LastData?.NewData;

        public string LastCarId { get; private set; }

        public bool IsApplicationExiting { get; private set; }

        /// <param name="storageRoot">The folder of the plugins' saved settings (PluginsData).</param>
        public PluginManager(string storageRoot = "PluginsData")
        {
            this.storageRoot = storageRoot;
            Instance = this;
            Settings = GetCommonStoragePath("PluginManagerSettings.json").FromJsonFileOrDefault<PluginManagerSettings>() ?? new PluginManagerSettings();
        }

        #region Storage

        /// <summary>
        /// The path of a file in the plugins' common storage folder; the folder is created if missing.
        /// </summary>
        public string GetCommonStoragePath(string fileName = null)
        {
            var folder = Path.Combine(storageRoot, "Common");
            Directory.CreateDirectory(folder);
            return fileName == null ? folder : Path.Combine(folder, fileName);
        }

        public void SaveSettings()
        {
            Settings.ToJsonFile(GetCommonStoragePath("PluginManagerSettings.json"));
        }

        #endregion

        #region Plugins

        /// <summary>
        /// Creates the core, main-menu and user plugins that PluginFinder finds and that are enabled,
        /// gives them the manager and starts them.
        /// </summary>
        public void LoadPlugins()
        {
            var types = PluginFinder.GetCorePlugins()
                .Concat(PluginFinder.GetMainMenuPlugins())
                .Concat(PluginFinder.GetUserPlugins())
                .Distinct()
                .Where(t => typeof(ICorePlugin).IsAssignableFrom(t) || IsEnabled(t))
                .ToList();
            foreach (var type in types)
            {
                StartPlugin(type);
            }
            PluginManagerEvents.Instance.RaisePluginManagerLoaded();
        }

        private bool IsEnabled(Type type)
        {
            if (IsPluginEnabled != null)
            {
                return IsPluginEnabled(type);
            }
            return !type.GetCustomAttributes(typeof(NoAutoEnablePluginAttribute), true).Any();
        }

        private IPlugin StartPlugin(Type type)
        {
            var existing = plugins.FirstOrDefault(i => i.Instance.GetType() == type);
            if (existing != null)
            {
                return existing.Instance;
            }

            foreach (PluginDependsOnAttribute dependency in type.GetCustomAttributes(typeof(PluginDependsOnAttribute), true))
            {
                StartPlugin(dependency.Dependency);
            }

            IPlugin plugin;
            try
            {
                plugin = (IPlugin)Activator.CreateInstance(type, true);
                plugin.PluginManager = this;
                plugins.Add(new PluginInstance(plugin));
                plugin.Init(this);
            }
            catch (Exception e)
            {
                Logging.Current.Error("Plugin " + type.FullName + " could not be started", e);
                plugins.RemoveAll(i => i.Instance.GetType() == type);
                return null;
            }
            return plugin;
        }

        public T GetPlugin<T>() where T : class
        {
            return plugins.Select(i => i.Instance).OfType<T>().FirstOrDefault();
        }

        public IEnumerable<T> GetPlugins<T>() where T : class
        {
            return plugins.Select(i => i.Instance).OfType<T>().ToList();
        }

        public IEnumerable<IPlugin> GetPlugins()
        {
            return plugins.Select(i => i.Instance).ToList();
        }

        public void EnablePlugin(Type pluginType)
        {
            if (StartPlugin(pluginType) != null)
            {
                PluginEnabled?.Invoke(this, pluginType);
            }
        }

        /// <summary>
        /// Enabling a plugin starts it at once, so no reload is needed.
        /// </summary>
        public bool PluginActivationRequiresReload(Type pluginType)
        {
            return false;
        }

        public void ShowPluginUI<T>() where T : class, IPlugin
        {
            var plugin = GetPlugin<T>();
            if (plugin != null)
            {
                PluginUIRequested?.Invoke(this, plugin);
            }
        }

        /// <summary>
        /// Has each plugin with settings write them, ends every plugin (last started first) and saves the settings.
        /// </summary>
        public void End()
        {
            IsApplicationExiting = true;
            PreApplicationExit?.Invoke(this, EventArgs.Empty);
            GameManager?.Stop();
            foreach (var plugin in GetPlugins<ISettingPlugin>())
            {
                try
                {
                    plugin.SaveSettings();
                }
                catch (Exception e)
                {
                    Logging.Current.Error("Plugin " + plugin.GetType().FullName + " failed to save its settings", e);
                }
            }
            foreach (var plugin in plugins.AsEnumerable().Reverse().ToList())
            {
                try
                {
                    plugin.Instance.End(this);
                }
                catch (Exception e)
                {
                    Logging.Current.Error("Plugin " + plugin.Instance.GetType().FullName + " failed to end", e);
                }
            }
            SaveSettings();
            ApplicationExit?.Invoke(this, EventArgs.Empty);
        }

        public void RequestApplicationExit(bool restart)
        {
            ApplicationExitRequested?.Invoke(this, restart);
        }

        public void StartGame()
        {
            GameStartRequested?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Game data loop

        /// <summary>
        /// Makes a game current: the previous game's manager stops, and the chosen game's manager
        /// starts; its updates then reach the data plugins. A game whose reader can't be made
        /// (its type isn't here) isn't made current: the current game stays.
        /// </summary>
        public void SetCurrentGame(SupportedGameManager game)
        {
            var manager = game?.Activate();
            if (game != null && manager == null)
            {
                return;
            }

            if (GameManager != null)
            {
                GameManager.DataUpdated -= GameManager_DataUpdated;
                GameManager.GameStateChanged -= GameManager_GameStateChanged;
                GameManager.SessionRestart -= GameManager_SessionRestart;
                GameManager.CarChanged -= GameManager_CarChanged;
                GameManager.TrackChanged -= GameManager_TrackChanged;
            }
            if (GameDescription != game)
            {
                GameDescription?.Deactivate();
            }

            GameDescription = game;
            GameManager = manager;
            LastData = null;
            LastCarId = null;

            if (GameManager != null)
            {
                GameManager.DataUpdated += GameManager_DataUpdated;
                GameManager.GameStateChanged += GameManager_GameStateChanged;
                GameManager.SessionRestart += GameManager_SessionRestart;
                GameManager.CarChanged += GameManager_CarChanged;
                GameManager.TrackChanged += GameManager_TrackChanged;
                GameManager.Start();
                PluginManagerEvents.Instance.RaiseGameConnected();
            }
        }

        private void GameManager_DataUpdated(GameData data, IGameManager manager)
        {
            OnDataUpdated(data);
        }

        private void GameManager_GameStateChanged(bool running, IGameManager manager)
        {
            GameStateChanged?.Invoke(running, this);
        }

        private void GameManager_SessionRestart(IGameManager manager)
        {
            SessionRestart?.Invoke(this);
        }

        private void GameManager_CarChanged(string newCar, IGameManager manager)
        {
            LastCarId = newCar;
            PluginManagerEvents.Instance.RaiseActiveCarChanged();
        }

        private void GameManager_TrackChanged(string newTrack, IGameManager manager)
        {
            PluginManagerEvents.Instance.RaiseActiveTrackChanged();
        }

        /// <summary>
        /// Hands one update to the data plugins: the core plugins first (they publish what the others
        /// read), then the real-time plugins, then the rest. A plugin that throws is logged and skipped
        /// for this update only.
        /// </summary>
        internal void OnDataUpdated(GameData data)
        {
            LastData = data;
            if (data?.NewData?.CarId != null)
            {
                LastCarId = data.NewData.CarId;
            }

            PluginManagerEvents.Instance.TriggerPreUpdate(this, ref data);

            foreach (var plugin in plugins
                .Where(i => i.Instance is IDataPlugin)
                .OrderBy(i => i.Instance is ICorePlugin ? 0 : i.Instance is IRTDataPlugin ? 1 : 2)
                .ToList())
            {
                var watch = Stopwatch.StartNew();
                try
                {
                    ((IDataPlugin)plugin.Instance).DataUpdate(this, ref data);
                    plugin.ChainedErrors = 0;
                }
                catch (Exception e)
                {
                    plugin.Errors++;
                    plugin.ChainedErrors++;
                    plugin.SkippedFrames++;
                    plugin.LastError = DateTime.Now;
                    Logging.Current.Error("Plugin " + plugin.Instance.GetType().FullName + " failed to update", e);
                }
                plugin.PerfHandle.LastDuration = watch.Elapsed;
            }

            foreach (var axis in registeredAxis.Values.ToList())
            {
                axis.UpdateValue();
            }

            DataUpdated?.Invoke(ref data, this);
            SDataUpdated?.Invoke(ref data, this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The full name of a plugin's property, action, event or input: "PluginTypeName.name".
        /// </summary>
        public string GetName(string name, Type pluginType)
        {
            return pluginType.Name + "." + name;
        }

        private PropertyEntry GetOrCreateProperty(string name, Type pluginType, Type valueType)
        {
            var fullName = GetName(name, pluginType);
            lock (GeneratedProperties)
            {
                if (!GeneratedProperties.TryGetValue(fullName, out var entry))
                {
                    entry = new PropertyEntry(fullName, pluginType, valueType);
                    GeneratedProperties[fullName] = entry;
                }
                return entry;
            }
        }

        public void AddProperty<T>(string name, Type pluginType, T defaultValue, string description = null)
        {
            var entry = GetOrCreateProperty(name, pluginType, typeof(T));
            entry.Value = defaultValue;
            entry.Description = description;
        }

        /// <summary>
        /// Declares a property of the given value type, holding that type's default value.
        /// </summary>
        public void AddProperty(string name, Type pluginType, Type valueType)
        {
            var entry = GetOrCreateProperty(name, pluginType, valueType);
            entry.Value = valueType.IsValueType ? Activator.CreateInstance(valueType) : null;
        }

        public void SetPropertyValue<T>(string name, Type pluginType, T value)
        {
            GetOrCreateProperty(name, pluginType, typeof(T)).Value = value;
        }

        /// <summary>
        /// The value of a property by its full name ("PluginTypeName.name"), or null when none has that name.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            PropertyEntry entry;
            lock (GeneratedProperties)
            {
                if (propertyName == null || !GeneratedProperties.TryGetValue(propertyName, out entry))
                {
                    return null;
                }
            }
            return entry.Evaluate();
        }

        public void AttachProperty(string name, Type pluginType, AttachedPropertyBase property, string description = null, bool hidden = false)
        {
            var entry = GetOrCreateProperty(name, pluginType, property?.type);
            entry.Attached = property;
            entry.Provider = null;
            entry.Description = description;
            entry.Hidden = hidden;
        }

        public void AttachDelegate<T>(string name, Type pluginType, Func<T> valueProvider, string description = null, bool hidden = false, SupportStatus supportStatus = SupportStatus.Supported)
        {
            var entry = GetOrCreateProperty(name, pluginType, typeof(T));
            entry.ValueType = typeof(T);
            entry.Provider = () => valueProvider();
            entry.Attached = null;
            entry.Description = description;
            entry.Hidden = hidden;
            entry.SupportStatus = supportStatus;
        }

        public void DetachDelegate(string name, Type pluginType)
        {
            DeleteProperty(name, pluginType);
        }

        public void DeleteProperty(string name, Type pluginType)
        {
            var fullName = GetName(name, pluginType);
            lock (GeneratedProperties)
            {
                if (GeneratedProperties.TryGetValue(fullName, out var entry))
                {
                    entry.IsDeleted = true;
                    GeneratedProperties.Remove(fullName);
                }
            }
        }

        /// <summary>
        /// Registers an axis (for example a MIDI control) whose value is read on each update.
        /// </summary>
        public RegisteredAxis AttachAxisDelegate(string name, Func<double> valueProvider, Func<bool> validProvider, Type pluginType, bool alreadyInitialized)
        {
            var fullName = GetName(name, pluginType);
            var axis = new RegisteredAxis(fullName, () => valueProvider(), alreadyInitialized, validProvider);
            registeredAxis[fullName] = axis;
            PluginManagerEvents.Instance.RaiseAxisListChanged(fullName, axis);
            return axis;
        }

        #endregion

        #region Actions, events and inputs

        private GeneratedAction RegisterAction(string name, Type pluginType, bool isInput)
        {
            var fullName = GetName(name, pluginType);
            var action = new GeneratedAction(pluginType.Name, PluginFinder.GetName(pluginType) ?? pluginType.Name, name) { IsInput = isInput };
            GeneratedActions[fullName] = action;
            return action;
        }

        public void AddAction(string name, Type pluginType, Action<PluginManager, string> action)
        {
            RegisterAction(name, pluginType, false).ActionStart = action;
        }

        public void AddAction<TPlugin>(string name, Action<PluginManager, string> action)
        {
            AddAction(name, typeof(TPlugin), action);
        }

        /// <summary>
        /// An action with a start (input pressed), an end (input released) and a press fallback
        /// (run alone when the action is triggered by a simple press).
        /// </summary>
        public void AddAction(string name, Type pluginType, bool isInput, Action<PluginManager, string> actionStart, Action<PluginManager, string> actionEnd, Action<PluginManager, string> pressFallback = null)
        {
            var action = RegisterAction(name, pluginType, isInput);
            action.ActionStart = actionStart;
            action.ActionEnd = actionEnd;
            action.PressFallback = pressFallback;
        }

        /// <summary>
        /// Removes the actions of a plugin type, or only those whose name starts with the prefix.
        /// </summary>
        public void ClearActions(Type pluginType, string prefix = null)
        {
            var start = GetName(prefix ?? "", pluginType);
            foreach (var key in GeneratedActions.Keys.Where(k => k.StartsWith(start, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                GeneratedActions.Remove(key);
            }
        }

        /// <summary>
        /// Runs an action by its full name: its press fallback if it has one, else its start then its end.
        /// </summary>
        public void TriggerAction(string actionName)
        {
            if (actionName == null || !GeneratedActions.TryGetValue(actionName, out var action))
            {
                return;
            }
            if (action.PressFallback != null)
            {
                action.PressFallback(this, actionName);
                return;
            }
            action.ActionStart?.Invoke(this, actionName);
            action.ActionEnd?.Invoke(this, actionName);
        }

        private void StartAction(string actionName)
        {
            if (actionName != null && GeneratedActions.TryGetValue(actionName, out var action))
            {
                (action.ActionStart ?? action.PressFallback)?.Invoke(this, actionName);
            }
        }

        private void EndAction(string actionName)
        {
            if (actionName != null && GeneratedActions.TryGetValue(actionName, out var action))
            {
                action.ActionEnd?.Invoke(this, actionName);
            }
        }

        public void AddEvent(string name, Type pluginType)
        {
            GeneratedEvents[GetName(name, pluginType)] = new PluginEvent();
        }

        public void AttachEvent(string name, Type pluginType, AttachedEvent attachedEvent)
        {
            AddEvent(name, pluginType);
            attachedEvent.Trigerred += () => TriggerEvent(name, pluginType);
        }

        /// <summary>
        /// Raises an event: its listeners are told, and the actions mapped to it run.
        /// </summary>
        public void TriggerEvent(string name, Type pluginType)
        {
            var fullName = GetName(name, pluginType);
            EventTriggered?.Invoke(this, fullName);
            foreach (var mapping in Settings.EventActionMapping.Where(m => string.Equals(m.Trigger, fullName, StringComparison.OrdinalIgnoreCase) && m.IsAllowed(GameName)).ToList())
            {
                TriggerAction(mapping.Target);
            }
        }

        public void AddInput(string name, Type pluginType)
        {
            GeneratedInputs[GetName(name, pluginType)] = pluginType;
        }

        public void RaiseInputMappingsChanged()
        {
            InputMappingsChanged?.Invoke(this, EventArgs.Empty);
        }

        private bool RaiseInput(string input, PressType pressType)
        {
            if (InputFilter?.Invoke(input, pressType) == true)
            {
                return true;
            }
            return InputTriggered?.Invoke(input, pressType) == true;
        }

        private IEnumerable<IInputMapping> MappingsOf(string input, params PressType[] pressTypes)
        {
            var mappings = Settings.InputActionMapping
                .Where(m => m.IsAllowed(GameName))
                .Cast<IInputMapping>()
                .Concat(PluginManagerEvents.Instance.CollectDynamicAxis().SelectMany(a => a.GetTriggers()));
            return mappings.Where(m => pressTypes.Contains(m.PressType) && string.Equals(m.Trigger, input, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// Runs what a mapping is bound to: a mapped action by its name, or the dynamic button action
        /// that holds the trigger.
        /// </summary>
        private void RunMapping(IInputMapping mapping, Action<string> runAction, Func<IAction, Action<PluginManager, string>> part)
        {
            if (mapping is InputMapping inputMapping)
            {
                runAction(inputMapping.Target);
                return;
            }
            var owner = PluginManagerEvents.Instance.CollectDynamicAxis().FirstOrDefault(a => a.Triggers.Contains(mapping));
            if (owner != null)
            {
                part(owner)?.Invoke(this, owner.ActionName);
            }
        }

        /// <summary>
        /// A complete input (short or long press) of a plugin: the mappings bound to it with that
        /// press type run their action.
        /// </summary>
        public void TriggerInput(string name, Type pluginType, PressType pressType)
        {
            var input = GetName(name, pluginType);
            AddInput(name, pluginType);
            if (RaiseInput(input, pressType))
            {
                return;
            }
            var pressTypes = pressType == PressType.ShortPress || pressType == PressType.LongPress ? new[] { pressType, PressType.ShortAndLongPress } : new[] { pressType };
            foreach (var mapping in MappingsOf(input, pressTypes))
            {
                RunMapping(mapping, TriggerAction, a => a.PressFallback ?? ((p, n) => { a.ActionStart?.Invoke(p, n); a.ActionEnd?.Invoke(p, n); }));
            }
        }

        /// <summary>
        /// An input goes down: the mappings "while pressed" start their action, and those "on press" run it.
        /// </summary>
        public void TriggerInputPress(string name, Type pluginType)
        {
            var input = GetName(name, pluginType);
            AddInput(name, pluginType);
            lock (pressedInputs)
            {
                pressedInputs[input] = DateTime.UtcNow;
            }
            if (RaiseInput(input, PressType.Down))
            {
                return;
            }
            foreach (var mapping in MappingsOf(input, PressType.During, PressType.On))
            {
                RunMapping(mapping, StartAction, a => a.ActionStart ?? a.PressFallback);
            }
            foreach (var mapping in MappingsOf(input, PressType.Press))
            {
                RunMapping(mapping, TriggerAction, a => a.PressFallback ?? a.ActionStart);
            }
        }

        /// <summary>
        /// An input goes up: the mappings "while pressed" end their action, those "on release" run it,
        /// and the press counts as a short or a long press by how long it was held.
        /// </summary>
        public void TriggerInputRelease(string name, Type pluginType)
        {
            var input = GetName(name, pluginType);
            DateTime pressedAt;
            lock (pressedInputs)
            {
                if (!pressedInputs.TryGetValue(input, out pressedAt))
                {
                    pressedAt = DateTime.UtcNow;
                }
                pressedInputs.Remove(input);
            }
            if (RaiseInput(input, PressType.Released))
            {
                return;
            }
            foreach (var mapping in MappingsOf(input, PressType.During, PressType.On))
            {
                RunMapping(mapping, EndAction, a => a.ActionEnd);
            }
            foreach (var mapping in MappingsOf(input, PressType.Release))
            {
                RunMapping(mapping, TriggerAction, a => a.PressFallback ?? a.ActionStart);
            }
            TriggerInput(name, pluginType, DateTime.UtcNow - pressedAt >= LongPressDuration ? PressType.LongPress : PressType.ShortPress);
        }

        #endregion

        #region Messages

        public PluginMessage CreatePluginMessage(string title)
        {
            return new PluginMessage(title);
        }

        public PluginMessage AddPluginMessage(string title)
        {
            return CreatePluginMessage(title);
        }

        public void TriggerPluginMessage(PluginMessageEventArgs message)
        {
            message.ShownDate = DateTime.Now;
            MessageChanged?.Invoke(this, message);
        }

        public void TriggerEventMessage(EventMessageEventArgs message)
        {
            message.ShownDate = DateTime.Now;
            EventMessageChanged?.Invoke(this, message);
        }

        #endregion
    }
}
