/*
 * Picks the dashboard a display device should show as the game, the car or a user shortcut
 * changes, and builds the ordered list used to cycle through dashes. UpdateState is called with
 * each game data snapshot. It compares the game name and car id with the last values it saw. On a
 * change it raises DashItemChanged or IdleDashItemChanged, but only with a dashboard that passes
 * the device availability check. The car playlist matched there is kept in CurrentCarSettings and
 * takes precedence in GetDashList, which GetNextDash and GetPreviousDash rely on.
 */
using GameReaderCommon;

using SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist.UI;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using SimHub.Plugins.UI;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist
{
    public class DashPlaylistManager : IDashboardDeviceContext, INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the device definition id on demand; when it is null,
        /// DashboardDeviceDefinitionId is null and that null is what every availability check
        /// receives.
        /// </summary>
        private readonly Func<string> deviceDefinitionIdProvider;

        public DashPlaylistManager(
            DashPlaylistSettings dashPlaylistSettings,
            string initialGameCode,
            Func<string> deviceDefinitionIdProvider = null)
        {
            this.deviceDefinitionIdProvider = deviceDefinitionIdProvider;
            // Assigning here replaces the property's initializer instance, so the settings passed
            // in are the ones whose playlists and shortcuts are used and whose event is subscribed
            // below.
            DashPlaylistSettings = dashPlaylistSettings;

            // Make sure playlist filters for dashes adapted for current game 
            DashPlaylistSettings.UpdateCurrentGame(initialGameCode);

            // Through this subscription a triggered shortcut switches the main dash immediately,
            // without waiting for the next UpdateState call.
            DashPlaylistSettings.ShortcutTriggered += DashPlaylistSettings_ShortcutTriggered;
        }
        /// <summary>
        /// Yields one trigger action per configured shortcut; the Select is lazy, so it reflects
        /// the shortcut collection at the time it is enumerated.
        /// </summary>
        public IEnumerable<DynamicButtonAction> GetDynamicActions()
        {
            return DashPlaylistSettings.DashShortcuts.Select(x => x.Trigger);
        }

        /// <summary>
        /// Shortcuts whose selected dashboard is null or unusable on this device are ignored, so
        /// listeners only receive dashboards the device can show.
        /// </summary>
        private void DashPlaylistSettings_ShortcutTriggered(object sender, DashShortcut e)
        {
            var dashboard = e.DashboardSelection.DashboardEx;

            if (IsAvailableForDevice(dashboard))
            {
                DashItemChanged?.Invoke(this, dashboard);
            }
        }

        public string DashboardDeviceDefinitionId => deviceDefinitionIdProvider?.Invoke();
        /// <summary>
        /// Queried from the plugin settings on every read, so the list follows whatever device id
        /// the provider returns at that moment.
        /// </summary>
        public IEnumerable<GraphicalDashItem> AvailableDashboardItems => GraphicalDashPlugin.GetSettings().GetItemsForDevice(DashboardDeviceDefinitionId);

        public event EventHandler<GraphicalDashItem> DashItemChanged;
        public event EventHandler<GraphicalDashItem> IdleDashItemChanged;
        public DashPlaylistSettings DashPlaylistSettings { get; } = new DashPlaylistSettings();

        private bool IsAvailableForDevice(GraphicalDashItem dashboard)
        {
            // A null dashboard counts as unavailable rather than throwing.
            return dashboard?.IsAvailableForDevice(DashboardDeviceDefinitionId) ?? false;
        }

        private IEnumerable<GraphicalDashItem> FilterAvailable(IEnumerable<GraphicalDashItem> dashboards)
        {
            return dashboards.Where(IsAvailableForDevice);
        }

        /// <summary>
        /// The remembered game code and car id persist between UpdateState calls; setting them to
        /// null makes the next call see a change and reapply everything.
        /// </summary>
        private string lastCarId;
        private string lastGameCode;
        /// <summary>
        /// Car playlist that lists the current car id, or null when none does; read later by
        /// GetDashList.
        /// </summary>
        private CarDash CurrentCarSettings;
        public void UpdateState(ref GameData data)
        {
            // The game code comes from the plugin manager, not from the data snapshot.
            var gameCode = PluginManager.Instance.GameName;

            // Game changed
            if (lastGameCode != gameCode)
            {
                // Clean currently created car settings for editing
                DashPlaylistSettings.CurrentGamePlaylist.CarCreationCandidate = null;

                // Update current playlist
                DashPlaylistSettings.UpdateCurrentGame(gameCode);

                // Apply start playlist when game change
                if (DashPlaylistSettings.CurrentGamePlaylist.DefaultMainDash.IsActive())
                {
                    var dashboardByProperties = DashPlaylistSettings.CurrentGamePlaylist.DefaultMainDash.Selection.DashboardEx;

                    if (IsAvailableForDevice(dashboardByProperties))
                    {
                        DashItemChanged?.Invoke(this, dashboardByProperties);
                    }
                }

                if (DashPlaylistSettings.CurrentGamePlaylist.DefaultIdleDash.IsActive())
                {
                    var dashboardByProperties = DashPlaylistSettings.CurrentGamePlaylist.DefaultIdleDash.Selection.DashboardEx;

                    if (IsAvailableForDevice(dashboardByProperties))
                    {
                        // When game start, show idle dash by default
                        IdleDashItemChanged?.Invoke(this, dashboardByProperties);
                    }
                }

                // Recorded after applying the defaults, so later calls for the same game skip this
                // block.
                lastGameCode = gameCode;
            }


            // Check car change
            // Note game code c can be "iRacing" but car id can also be deep car class like 'DC_F4_R4_67'
            var carid = data.GameRunning ? data?.NewData?.CarId : null;

            // When the game is not running carid is null, so leaving a game counts as a car change
            // to null.
            if (lastCarId != carid)
            {
                // Get new car dash that contains the car id
                lastCarId = carid;

                // Flattens every car playlist into playlist and car pairs and keeps the first
                // playlist listing this car id; if several list it, the earliest in CarDashes
                // wins.
                CurrentCarSettings = this.DashPlaylistSettings.CurrentGamePlaylist.CarDashes
                    .SelectMany(i => i.Cars.Select(j => new { PlayList = i, Car = j }))
                    .FirstOrDefault(i => i.Car.CarId == carid)?.PlayList;

                // Mark the current car playlist as active (disable others)
                foreach (var item in this.DashPlaylistSettings.CurrentGamePlaylist.CarDashes)
                {
                    // Only the matched playlist becomes active; with no match, every car playlist
                    // is marked inactive.
                    item.IsActive = item == CurrentCarSettings;
                }

                // Get new carId dashboards
                var dashboardsByCarId = CurrentCarSettings?.Items?.Select(i => i.DashboardEx) ?? Enumerable.Empty<GraphicalDashItem>();
                // Only the first dash of the car playlist that is available on this device is
                // applied; unavailable entries before it are skipped.
                var firstAvailable = FilterAvailable(dashboardsByCarId).FirstOrDefault();

                // Do we have dash settings for that car?
                if (firstAvailable != null)
                {
                    // Change dash for new car id
                    DashItemChanged?.Invoke(this, firstAvailable);
                }
                else
                {
                    // If we have car data and no car dash available then use general playlist
                    const Boolean treatGt3AsNoCarForDefaultDashboards = true;

                    // Example: a car id such as DC_F4_R4_67 never falls back. A car with no
                    // playlist, or one whose playlist holds only that car flagged IsGt3, gets the
                    // default main dash, provided the default is active and enabled for unknown
                    // cars.
                    if (lastCarId != null                       // Car id is not null (running in a game)
                        && !lastCarId.StartsWith("DC_")                 // Is not an iRacing car class wet/dry generic type such as DC_FormulaLadyBug_DRY_17
                        && (CurrentCarSettings == null
                            || (treatGt3AsNoCarForDefaultDashboards
                                && CurrentCarSettings.Cars.Count == 1
                                && CurrentCarSettings.Cars[0].CarId == lastCarId
                                && CurrentCarSettings.Cars[0].IsGt3))

                        && DashPlaylistSettings.CurrentGamePlaylist.DefaultMainDash.IsActive()  // we have specified a default dash when no-specific car
                        && DashPlaylistSettings.CurrentGamePlaylist.UseDefaultMainDashForUnkownCars) // and we indeed want to use it
                    {
                        var dashboardByProperties = DashPlaylistSettings.CurrentGamePlaylist.DefaultMainDash.Selection.DashboardEx;

                        if (IsAvailableForDevice(dashboardByProperties))
                        {
                            DashItemChanged?.Invoke(this, dashboardByProperties);
                        }
                    }
                }
            }

            // Evaluated on every call, so the global playlist is marked active whenever no car
            // playlist matched.
            DashPlaylistSettings.IsGlobalPlaylistActive = CurrentCarSettings == null;

            // Update car creation candidate for per car dash playlist setting
            DashPlaylistSettings.CurrentGamePlaylist.CarCreationCandidate = data.NewData?.CarSettings ?? DashPlaylistSettings.CurrentGamePlaylist.CarCreationCandidate;
        }

        /// <summary>
        /// Steps forward within GetDashList; if the cycle gives nothing it falls back to the first
        /// entry, and with nothing at all the current dash is kept.
        /// </summary>
        public GraphicalDashItem GetNextDash(GraphicalDashItem current)
        {
            var dashes = GetDashList();
            return
                dashes.NextCycle(current)
                ?? dashes.FirstOrDefault()
                ?? current;
        }
        /// <summary>
        /// Mirror of GetNextDash, stepping backward with the same fallbacks.
        /// </summary>
        public GraphicalDashItem GetPreviousDash(GraphicalDashItem current)
        {
            var dashes = GetDashList();
            return
                dashes.PreviousCycle(current)
                ?? dashes.FirstOrDefault()
                ?? current;
        }

        /// <summary>
        /// A car playlist with any items wins even if filtering leaves it empty; the empty list
        /// then makes GetNextDash return the current dash.
        /// </summary>
        private List<GraphicalDashItem> GetDashList()
        {
            // If current car has a custom playlist, it must always be used
            if ((CurrentCarSettings?.Items?.Any()).GetValueOrDefault())
            {
                return FilterAvailable(CurrentCarSettings.Items.Select(i => i.DashboardEx)).ToList();
            }

            switch (DashPlaylistSettings.EffectivePlaylist.PlayListMode)
            {
                // Favourite non-overlay dashboards, in the order OrderForDashboardSelection gives.
                case PlayListMode.FavoriteDashboards:
                    return
                        AvailableDashboardItems
                        .Where(i => !i.Metadata.IsOverlay && i.Parameters.Favourite)
                        .OrderForDashboardSelection()
                        .ToList();

                // Unlike the other modes, this keeps the user's own item order, dropping only
                // unavailable dashboards.
                case PlayListMode.SpecifiedList:
                    return
                        FilterAvailable(DashPlaylistSettings.EffectivePlaylist.Items
                        .Select(i => i.DashboardEx))
                        .ToList();

                case PlayListMode.AllDashboards:
                    return
                        AvailableDashboardItems
                        .Where(i => !i.Metadata.IsOverlay)
                        .OrderForDashboardSelection()
                        .ToList();

                // Categories compare case-insensitively, and dashboards with a null category are
                // excluded.
                case PlayListMode.DashboardsCategory:
                    return
                        AvailableDashboardItems
                        .Where(i =>
                            !i.Metadata.IsOverlay
                            && (i.Parameters.Category?.Equals(DashPlaylistSettings.EffectivePlaylist.PlaylistCategory, StringComparison.InvariantCultureIgnoreCase) ?? false))
                        .OrderForDashboardSelection()
                        .ToList();

                default:
                    // Any other mode value is rejected with an exception.
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Edits the current game's playlist; items are written back only when the dialog closes
        /// with OK, so cancelling leaves the playlist unchanged.
        /// </summary>
        public void EditGamePlaylist(FrameworkElement owner)
        {
            var pe = new PlaylistEditor(DashPlaylistSettings.CurrentGamePlaylist, AvailableDashboardItems);
            pe.ShowDialogWindow(owner, () =>
            {
                if (pe.DialogResult == DialogResult.OK)
                {
                    this.DashPlaylistSettings.CurrentGamePlaylist.Items = pe.PlaylistItems;
                }
            }, DialogOptions.None);
        }
        /// <summary>
        /// Same flow as EditGamePlaylist, but for the default playlist shared by games that do not
        /// override it.
        /// </summary>
        public void EditDefaultPlaylist(FrameworkElement owner)
        {
            var pe = new PlaylistEditor(DashPlaylistSettings.DefaultPlaylist, AvailableDashboardItems);
            pe.ShowDialogWindow(owner, () =>
            {
                if (pe.DialogResult == DialogResult.OK)
                {
                    this.DashPlaylistSettings.DefaultPlaylist.Items = pe.PlaylistItems;
                }
            }, DialogOptions.None);
        }

        internal void EditPerCarDashs()
        {
        }

        /// <summary>
        /// Clears the remembered game and car so the next UpdateState treats both as changed and
        /// reapplies the defaults and car dash.
        /// </summary>
        internal void ReapplyCarSettings()
        {
            lastGameCode = null;
            lastCarId = null;
        }
        /// <summary>
        /// Same reset as ReapplyCarSettings, forcing both the game and car blocks to run again.
        /// </summary>
        internal void ReapplyGameSettings()
        {
            lastGameCode = null;
            lastCarId = null;
        }

        /// <summary>
        /// Adding to the collection fires the settings' CollectionChanged handler, which hooks the
        /// new shortcut's trigger event.
        /// </summary>
        internal void AddDashShortcut()
        {
            this.DashPlaylistSettings.DashShortcuts.Add(new DashShortcut());
        }

        internal void DeleteShortcut(DashShortcut dashShortcut)
        {
            this.DashPlaylistSettings.DashShortcuts.Remove(dashShortcut);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
