using Newtonsoft.Json;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist
{
    public class DashPlaylistSettings : INotifyPropertyChanged
    {
        private bool _IsExpanded;
        private string _CurrentGameCode;
        private GameDashPlaylist _CurrentGamePlaylist;
        private bool _IsGlobalPlaylistActive;

        #region Editor
        public GlobalDashPlaylist DefaultPlaylist { get; } = new GlobalDashPlaylist();

        [JsonProperty]
        private Dictionary<string, GameDashPlaylist> GamePlaylists { get; } = new Dictionary<string, GameDashPlaylist>(System.StringComparer.OrdinalIgnoreCase);
        #endregion

        public System.Collections.ObjectModel.ObservableCollection<DashShortcut> DashShortcuts { get; } = new System.Collections.ObjectModel.ObservableCollection<DashShortcut>();

        public DashPlaylistSettings()
        {
            // Needed to subscribe/unsubscribe to the shortcut triggered event
            DashShortcuts.CollectionChanged += DashShortcuts_CollectionChanged;
        }

        public bool IsExpanded
        {
            get { return this._IsExpanded; }
            set
            {
                if (IsExpanded == value)
                    return;
                _IsExpanded = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsExpanded)));
            }
        }

        #region Runtime

        private void DashShortcuts_CollectionChanged(
            object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (var item in DashShortcuts)
            {
                item.ShortcutTriggered -= Item_ShortcutTriggered;
                item.ShortcutTriggered += Item_ShortcutTriggered;
            }
        }

        public event System.EventHandler<DashShortcut> ShortcutTriggered;
        private void Item_ShortcutTriggered(object sender, System.EventArgs e)
        {
            ShortcutTriggered?.Invoke(this, sender as DashShortcut);
        }

        [JsonIgnore]
        public string CurrentGameCode
        {
            get => _CurrentGameCode;
            private set
            {
                if (string.Equals(_CurrentGameCode, value, System.StringComparison.Ordinal))
                    return;
                _CurrentGameCode = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentGameManager)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentGameCode)));
            }
        }
        [JsonIgnore]
        public SupportedGameManager CurrentGameManager => Configuration.Games.FirstOrDefault(i => i.Code.Equals(CurrentGameCode, System.StringComparison.InvariantCultureIgnoreCase));

        [JsonIgnore]
        public bool OverrideDefaultPlaylistSettings
        {
            get => CurrentGamePlaylist.OverrideDefaultPlaylistSettings;
            set
            {
                if (OverrideDefaultPlaylistSettings == value)
                    return;
                CurrentGamePlaylist.OverrideDefaultPlaylistSettings = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EffectivePlaylist)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OverrideDefaultPlaylistSettings)));
            }
        }

        [JsonIgnore]
        public GlobalDashPlaylist EffectivePlaylist => CurrentGamePlaylist.OverrideDefaultPlaylistSettings
            ? CurrentGamePlaylist
            : DefaultPlaylist;
        [JsonIgnore]
        public GameDashPlaylist CurrentGamePlaylist
        {
            get => _CurrentGamePlaylist;
            private set
            {
                if (Equals(_CurrentGamePlaylist, value))
                    return;
                _CurrentGamePlaylist = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OverrideDefaultPlaylistSettings)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EffectivePlaylist)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentGamePlaylist)));
            }
        }

        [JsonIgnore]
        public bool IsGlobalPlaylistActive
        {
            get => _IsGlobalPlaylistActive;
            set
            {
                if (_IsGlobalPlaylistActive == value)
                    return;
                _IsGlobalPlaylistActive = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsGlobalPlaylistActive)));
            }
        }

        public void UpdateCurrentGame(string gameCode)
        {
            CurrentGameCode = gameCode;
            // Update current playlist
            CurrentGamePlaylist = GamePlaylists.GetOrAdd(gameCode, () => new GameDashPlaylist());
        }


        #region Fody PropertyChanged Implementation
        #pragma warning disable 0067
        [System.CodeDom.Compiler.GeneratedCode("PropertyChanged.Fody","4.1.0.0")]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #pragma warning restore 0067
        [System.CodeDom.Compiler.GeneratedCode("PropertyChanged.Fody","4.1.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        protected void OnPropertyChanged(global::System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            global::System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
        #endregion
        #endregion
    }
}
