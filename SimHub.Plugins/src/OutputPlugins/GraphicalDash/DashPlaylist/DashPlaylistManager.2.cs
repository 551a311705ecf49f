/*
 * Decides which dashboard to show as game and car change, and answers next and previous requests
 * within the playlist in effect. UpdateState compares the current game name and car id with the
 * last values it saw. A new game switches the settings to that game's playlist and raises the
 * default main and idle dashes. A new car finds the first car playlist listing it, marks that
 * playlist active and raises its first item or, for unknown cars, the default main dash. Shortcut
 * triggers coming from the settings are forwarded as DashItemChanged.
 */
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist
{
    [AddINotifyPropertyChangedInterface]
    public class DashPlaylistManager
    {
        /// <summary>
        /// Last values seen. A null counts as not yet seen, so setting these to null makes the next
        /// UpdateState redo its work whenever the current values are non-null.
        /// </summary>
        private string lastCarId;
        private string lastGameCode;
        /// <summary>
        /// The car playlist matching the current car, or null. It decides both which event
        /// UpdateState raises and which list GetDashList returns.
        /// </summary>
        private CarDash CurrentCarSettings;
        public IEnumerable<DynamicButtonAction> GetDynamicActions()
        {
            // Yields one button action per shortcut, in collection order.
            return DashPlaylistSettings.DashShortcuts.Select(x => x.Trigger);
        }

        public event EventHandler<GraphicalDashItem> DashItemChanged;
        public event EventHandler<GraphicalDashItem> IdleDashItemChanged;

        /// <summary>
        /// The constructor replaces this initial value with the instance it is given.
        /// </summary>
        public DashPlaylistSettings DashPlaylistSettings { get; } = new DashPlaylistSettings();
        public DashPlaylistManager(DashPlaylistSettings dashPlaylistSettings, string initialGameCode)
        {
            DashPlaylistSettings = dashPlaylistSettings;
            // Selects the initial game's playlist up front, because UpdateState reads
            // CurrentGamePlaylist before its first game switch.
            DashPlaylistSettings.UpdateCurrentGame(initialGameCode);
            DashPlaylistSettings.ShortcutTriggered += DashPlaylistSettings_ShortcutTriggered;
        }

        private void DashPlaylistSettings_ShortcutTriggered(object sender, DashShortcut e)
        {
            // Shortcuts with no dashboard picked are ignored.
            if (e.DashboardSelection.DashboardEx != null)
            {
                DashItemChanged?.Invoke(this, e.DashboardSelection);
            }
        }

        public void UpdateState(ref GameReaderCommon.GameData data)
        {
            // The game code comes from the plugin manager, not from the game data passed in.
            var gamecode = PluginManager.Instance.GameName;
            if (lastGameCode != gamecode)
            {
                // Clears the candidate on the outgoing game's playlist before switching, so it
                // does not linger there.
                DashPlaylistSettings.CurrentGamePlaylist.CarCreationCandidate = null;
                DashPlaylistSettings.UpdateCurrentGame(gamecode);
                if (DashPlaylistSettings.CurrentGamePlaylist.DefaultMainDash.IsActive())
                {
                    DashItemChanged?.Invoke(this, DashPlaylistSettings.CurrentGamePlaylist.DefaultMainDash.Selection);
                }

                if (DashPlaylistSettings.CurrentGamePlaylist.DefaultIdleDash.IsActive())
                {
                    IdleDashItemChanged?.Invoke(this, DashPlaylistSettings.CurrentGamePlaylist.DefaultIdleDash.Selection);
                }

                lastGameCode = gamecode;
            }

            // Reports no car while the game is not running, so stopping the game counts as a
            // change to a null car.
            var carid = data.GameRunning ? data?.NewData?.CarId : null;

            if (lastCarId != carid)
            {
                lastCarId = carid;
                // Flattens each playlist's cars into playlist/car pairs and takes the first pair
                // whose CarId equals the id. For example, if car "x" is in the second and third
                // playlists, the second one wins.
                CurrentCarSettings = DashPlaylistSettings.CurrentGamePlaylist.CarDashes
                    .SelectMany(i => i.Cars.Select(j => new { PlayList = i, Car = j }))
                    .FirstOrDefault(i => i.Car.CarId == carid)?.PlayList;

                foreach (var dash in DashPlaylistSettings.CurrentGamePlaylist.CarDashes)
                {
                    dash.IsActive = dash == CurrentCarSettings;
                }

                // A matching playlist with no items raises nothing, because the fallback below
                // requires that no playlist matched.
                if (CurrentCarSettings?.Items?.Any() == true)
                {
                    DashItemChanged?.Invoke(this, CurrentCarSettings.Items.First().DashboardEx);
                }
                else if (lastCarId != null && !lastCarId.StartsWith("DC_") && CurrentCarSettings == null && DashPlaylistSettings.CurrentGamePlaylist.DefaultMainDash.IsActive() && DashPlaylistSettings.CurrentGamePlaylist.UseDefaultMainDashForUnkownCars)
                {
                    // Reached only when the car id is non-null, does not start with "DC_" and has
                    // no playlist, and the default main dash is active and allowed for unknown
                    // cars.
                    DashItemChanged?.Invoke(this, DashPlaylistSettings.CurrentGamePlaylist.DefaultMainDash.Selection);
                }
            }

            // The global playlist counts as active whenever no car playlist matched, including
            // when there is no car.
            DashPlaylistSettings.IsGlobalPlaylistActive = (CurrentCarSettings == null);
            // Keeps the previous candidate when this update carries no car settings.
            DashPlaylistSettings.CurrentGamePlaylist.CarCreationCandidate = data.NewData?.CarSettings ?? DashPlaylistSettings.CurrentGamePlaylist.CarCreationCandidate;
        }

        public GraphicalDashItem GetNextDash(GraphicalDashItem current)
        {
            var list = GetDashList();
            // Cycles within the list. If that gives null, it falls back to the list's first item
            // and then to the current dash.
            var result = list?.NextCycle(current) ?? list.FirstOrDefault() ?? current;
            return result;
        }

        public GraphicalDashItem GetPreviousDash(GraphicalDashItem current)
        {
            var list = GetDashList();
            var result = list?.PreviousCycle(current) ?? list.FirstOrDefault() ?? current;
            return result;
        }

        private List<GraphicalDashItem> GetDashList()
        {
            // A car playlist with items takes precedence over the playlist mode.
            if (CurrentCarSettings?.Items?.Any() == true)
            {
                return CurrentCarSettings.Items.Select(i => i.DashboardEx).ToList();
            }

            // Otherwise the effective playlist's mode picks the source. Every mode except
            // SpecifiedList draws from the plugin's dashboards and leaves out overlays.
            switch (DashPlaylistSettings.EffectivePlaylist.PlayListMode)
            {
                case PlayListMode.FavoriteDashboards:
                    return GraphicalDashPlugin.GetSettings().Items.Where(i => !i.Metadata.IsOverlay && i.Parameters.Favourite).ToList();
                case PlayListMode.SpecifiedList:
                    return DashPlaylistSettings.EffectivePlaylist.Items.Select(i => i.DashboardEx).ToList();
                case PlayListMode.AllDashboards:
                    return GraphicalDashPlugin.GetSettings().Items.Where(i => !i.Metadata.IsOverlay).ToList();
                case PlayListMode.DashboardsCategory:
                    // The category match ignores case, and dashboards with no category never
                    // match.
                    return GraphicalDashPlugin.GetSettings().Items.Where(i => !i.Metadata.IsOverlay && (i.Parameters.Category?.Equals(DashPlaylistSettings.EffectivePlaylist.PlaylistCategory, StringComparison.InvariantCultureIgnoreCase) == true)).ToList();
                default:
                    // Any mode not listed here throws.
                    throw new NotSupportedException();
            }
        }

        public void EditGamePlaylist(System.Windows.FrameworkElement owner)
        {
            var pe = new UI.PlaylistEditor(DashPlaylistSettings.CurrentGamePlaylist);
            // Items are replaced only when the dialog closes with OK; any other result leaves the
            // playlist unchanged.
            pe.ShowDialogWindow(owner, () =>
            {
                if (pe.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    DashPlaylistSettings.CurrentGamePlaylist.Items = pe.PlaylistItems;
                }
            });
        }

        public void EditDefaultPlaylist(System.Windows.FrameworkElement owner)
        {
            var pe = new UI.PlaylistEditor(DashPlaylistSettings.DefaultPlaylist);
            pe.ShowDialogWindow(owner, () =>
            {
                if (pe.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    DashPlaylistSettings.DefaultPlaylist.Items = pe.PlaylistItems;
                }
            });
        }

        internal void EditPerCarDashs()
        {
        }

        internal void ReapplyCarSettings()
        {
            // Makes the next UpdateState rerun both the game step and the car step, provided the
            // game code and car id are non-null.
            lastGameCode = null;
            lastCarId = null;
        }

        internal void ReapplyGameSettings()
        {
            lastGameCode = null;
            lastCarId = null;
        }

        internal void AddDashShortcut()
        {
            // The settings' collection handler wires up the new shortcut's trigger.
            DashPlaylistSettings.DashShortcuts.Add(new DashShortcut());
        }

        internal void DeleteShortcut(DashShortcut dashShortcut)
        {
            DashPlaylistSettings.DashShortcuts.Remove(dashShortcut);
        }
    }
}
