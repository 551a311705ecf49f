/*
 * Stores the default playlist, the shortcut list and one game playlist per game code, and tracks
 * which game is current. Game playlists live in a dictionary that ignores case and is serialized
 * through a private property, while current-game state is kept out of JSON. Triggers from every
 * shortcut are funneled into a single ShortcutTriggered event. EffectivePlaylist returns the
 * current game's playlist when it overrides the default, and the default playlist otherwise.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist
{
    [AddINotifyPropertyChangedInterface]
    public class DashPlaylistSettings
    {
        public GlobalDashPlaylist DefaultPlaylist { get; } = new GlobalDashPlaylist();
        public ObservableCollection<DashShortcut> DashShortcuts { get; } = new ObservableCollection<DashShortcut>();

        private bool _IsExpanded = false;
        public bool IsExpanded { get => _IsExpanded; set { if (_IsExpanded == value) return; _IsExpanded = value; } }

        /// <summary>
        /// JsonProperty lets this private dictionary be serialized. Keys ignore case, so "ABC" and
        /// "abc" share one playlist.
        /// </summary>
        [JsonProperty]
        private Dictionary<string, GameDashPlaylist> GamePlaylists { get; } = new Dictionary<string, GameDashPlaylist>(StringComparer.OrdinalIgnoreCase);

        public DashPlaylistSettings()
        {
            DashShortcuts.CollectionChanged += DashShortcuts_CollectionChanged;
        }

        private void DashShortcuts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removing the handler before adding it keeps one handler per current item, however
            // often the collection changes.
            foreach (var item in DashShortcuts)
            {
                item.ShortcutTriggered -= Item_ShortcutTriggered;
                item.ShortcutTriggered += Item_ShortcutTriggered;
            }
        }

        public event EventHandler<DashShortcut> ShortcutTriggered;

        private void Item_ShortcutTriggered(object sender, EventArgs e)
        {
            // The sender is cast to DashShortcut, so a sender of any other type arrives as null.
            ShortcutTriggered?.Invoke(this, sender as DashShortcut);
        }

        private string _CurrentGameCode;
        [JsonIgnore]
        public string CurrentGameCode { get => _CurrentGameCode; private set { if (string.Equals(_CurrentGameCode, value, StringComparison.Ordinal)) return; _CurrentGameCode = value; } }

        [JsonIgnore]
        public SupportedGameManager CurrentGameManager { get => Configuration.Games.FirstOrDefault(i => i.Code.Equals(CurrentGameCode, StringComparison.InvariantCultureIgnoreCase)); }
        /// <summary>
        /// Passes through to the current game playlist, which must already be set.
        /// EffectivePlaylist is notified too, because its result depends on this flag.
        /// </summary>
        [JsonIgnore]
        [AlsoNotifyFor(nameof(EffectivePlaylist))]
        public bool OverrideDefaultPlaylistSettings { get => CurrentGamePlaylist.OverrideDefaultPlaylistSettings; set => CurrentGamePlaylist.OverrideDefaultPlaylistSettings = value; }

        [JsonIgnore]
        public GlobalDashPlaylist EffectivePlaylist => CurrentGamePlaylist.OverrideDefaultPlaylistSettings ? CurrentGamePlaylist : (GlobalDashPlaylist)DefaultPlaylist;

        private GameDashPlaylist _CurrentGamePlaylist;
        [JsonIgnore]
        public GameDashPlaylist CurrentGamePlaylist { get => _CurrentGamePlaylist; private set { if (Equals(_CurrentGamePlaylist, value)) return; _CurrentGamePlaylist = value; } }

        private bool _IsGlobalPlaylistActive;
        [JsonIgnore]
        public bool IsGlobalPlaylistActive { get => _IsGlobalPlaylistActive; set { if (_IsGlobalPlaylistActive == value) return; _IsGlobalPlaylistActive = value; } }

        public void UpdateCurrentGame(string gameCode)
        {
            CurrentGameCode = gameCode;
            // Fetches the playlist stored under this code, passing a factory that builds a new
            // GameDashPlaylist when none is stored.
            CurrentGamePlaylist = GamePlaylists.GetOrAdd(gameCode, () => new GameDashPlaylist(), false);
        }
    }
}
