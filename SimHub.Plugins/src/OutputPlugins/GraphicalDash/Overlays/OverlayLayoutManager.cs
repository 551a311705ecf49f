using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using PropertyChanged;
using SimHub.Plugins.Styles;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Overlays
{
    /// <summary>
    /// Runs an overlay layout: each part's dashboard in its own overlay dash window, shown while a game runs
    /// (or forced shown/hidden), with the control window (OverlayLayoutControlWindow) to add, place, remove
    /// and save the overlays.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class OverlayLayoutManager
    {
        /// <summary>
        /// One window per part. An entry is removed when its window closes.
        /// </summary>
        private readonly Dictionary<OverlayLayoutPart, DashWindowController> controllers = new Dictionary<OverlayLayoutPart, DashWindowController>();
        private DispatcherTimer gameTimer;
        private OverlayLayoutControlWindow editor;
        private TaskCompletionSource<bool> editCompletion;

        public OverlayLayoutManager(OverlayLayout overlayLayout, bool isAutomaticStart = false)
        {
            OverlayLayout = overlayLayout;
            IsAutomaticStart = isAutomaticStart;
        }

        public OverlayLayout OverlayLayout { get; }

        public bool IsAutomaticStart { get; }

        public OverlayDisplayMode DisplayMode { get; private set; }

        public OverlayStatus Status { get; private set; }

        /// <summary>
        /// The layout is in edition exactly while a completion is pending.
        /// </summary>
        public bool IsEditing => editCompletion != null;

        public bool ForceHide
        {
            get => DisplayMode == OverlayDisplayMode.ForceHide;
            // Clearing ForceHide returns to Auto, even when the mode was ForceShow.
            set => SetDisplayMode(value ? OverlayDisplayMode.ForceHide : OverlayDisplayMode.Auto);
        }

        public bool ForceShow
        {
            get => DisplayMode == OverlayDisplayMode.ForceShow;
            set => SetDisplayMode(value ? OverlayDisplayMode.ForceShow : OverlayDisplayMode.Auto);
        }

        /// <summary>
        /// Setting it returns to the automatic display (shown while a game runs); clearing it keeps the mode.
        /// </summary>
        public bool Auto
        {
            get => DisplayMode == OverlayDisplayMode.Auto;
            set
            {
                if (value)
                    SetDisplayMode(OverlayDisplayMode.Auto);
            }
        }

        private void SetDisplayMode(OverlayDisplayMode mode)
        {
            DisplayMode = mode;
            UpdateVisibility();
        }

        public void Start()
        {
            foreach (var part in OverlayLayout.Parts.ToList())
                StartPart(part);
            // Polled every second, because in Auto the visibility follows whether the last game
            // data has a running game.
            gameTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            gameTimer.Tick += (s, e) => UpdateVisibility();
            gameTimer.Start();
            UpdateVisibility();
        }

        public void Stop()
        {
            gameTimer?.Stop();
            gameTimer = null;
            // The edition is finished before the windows close, so their positions are still
            // copied into the parts.
            FinishEdit();
            // Closing a window raises Closed, which removes it from the dictionary, hence the
            // copy.
            foreach (var controller in controllers.Values.ToList())
                controller.Close();
            controllers.Clear();
        }

        public void RestartLayout()
        {
            Stop();
            Start();
        }

        private void StartPart(OverlayLayoutPart part)
        {
            // Dashboard codes match case-insensitively. Without the list model, no dashboard is
            // found and no window starts.
            var item = GraphicalDashPluginListModel.Instance?.Items.FirstOrDefault(i => string.Equals(i.Code, part.DashboardCode, StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                Logging.Current.Info("Overlay layout " + OverlayLayout.Title + " : dashboard " + part.DashboardCode + " is not installed");
                return;
            }

            var controller = EditorModel.CreateDashboardWindow(EditorModel.LoadFromFile(item.Path, false, null), new DashboardRunParameters
            {
                IsOverlay = true,
                IsAutoStart = IsAutomaticStart,
                WindowPositionSettings = part.WindowPositionSettings ?? new WindowPositionSettings(),
                UseTransparency = true,
                TopMost = true
            });
            controller.StopLayoutEditionClicked += c => FinishEdit();
            controller.Closed += (c, reason) =>
            {
                controllers.Remove(part);
                // The last overlay closed: nothing is left to place.
                if (controllers.Count == 0)
                    FinishEdit();
            };
            // A second start of the same part replaces its dictionary entry.
            controllers[part] = controller;
            controller.Show();
            // A window added mid-edition gets the placement layer and the current visibility.
            controller.OverlayPlacementMode = IsEditing;
            controller.WindowVisible = IsShown;
        }

        /// <summary>
        /// Windows are shown while editing, while a game is connected and while forced visible.
        /// </summary>
        private bool IsShown => Status != OverlayStatus.WaitingForGame && Status != OverlayStatus.ForceHidden;

        private void UpdateVisibility()
        {
            // Editing comes first, so overlays stay visible while they are placed, even when
            // force-hidden.
            if (IsEditing)
                Status = OverlayStatus.Editing;
            else if (DisplayMode == OverlayDisplayMode.ForceHide)
                Status = OverlayStatus.ForceHidden;
            else if (DisplayMode == OverlayDisplayMode.ForceShow)
                Status = OverlayStatus.ForceVisible;
            else
                Status = PluginManager.Instance?.LastData?.GameRunning == true ? OverlayStatus.GameConnected : OverlayStatus.WaitingForGame;

            foreach (var controller in controllers.Values)
                controller.WindowVisible = IsShown;
        }

        public void ShowEditor(bool activate = true)
        {
            editor = new OverlayLayoutControlWindow(this) { ShowActivated = activate };
            editor.Show();
        }

        /// <summary>
        /// ShowEditor must have been called first; editor is null until then.
        /// </summary>
        public void MinimizeControls()
        {
            editor.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Hides the control window while the overlays are placed (see EditLayout).
        /// </summary>
        public Task StartEdit()
        {
            return editor.StartEdit();
        }

        /// <summary>
        /// Shows every overlay with its placement layer until one of them ends the edition (or the layout
        /// stops); their window positions are then kept in the parts. With no overlay shown there is nothing to place.
        /// </summary>
        public async Task EditLayout(OverlayLayoutControlWindow window)
        {
            // A second call while editing returns at once rather than waiting for the first
            // edition.
            if (IsEditing || controllers.Count == 0)
                return;
            editCompletion = new TaskCompletionSource<bool>();
            UpdateVisibility();
            foreach (var controller in controllers.Values)
                controller.OverlayPlacementMode = true;
            // Completes when FinishEdit runs, from the control window, an overlay, the last
            // overlay closing, or Stop.
            await editCompletion.Task;
        }

        private void FinishEdit()
        {
            if (editCompletion == null)
                return;
            foreach (var pair in controllers)
            {
                pair.Value.OverlayPlacementMode = false;
                pair.Key.WindowPositionSettings = pair.Value.GetWindowPositionSettings();
            }
            // Cleared before the result is set, so code resumed by the result already sees
            // IsEditing false and the updated status.
            var completion = editCompletion;
            editCompletion = null;
            UpdateVisibility();
            completion.TrySetResult(true);
        }

        public async Task ToggleEdit()
        {
            if (IsEditing)
                FinishEdit();
            else
                await StartEdit();
        }

        public void ToggleVisibility()
        {
            // ForceShow also toggles to ForceHide, since it is not ForceHide.
            ForceHide = !ForceHide;
        }

        public void AddOverlay(GraphicalDashItem item)
        {
            // A new part has no position yet; its window starts with default position settings.
            var part = new OverlayLayoutPart { DashboardCode = item.Code };
            OverlayLayout.Parts.Add(part);
            StartPart(part);
        }

        /// <summary>
        /// Offers the installed overlay dashboards in a menu at the mouse; the one clicked is added.
        /// </summary>
        public Task AddOverlay(Window owner)
        {
            var closed = new TaskCompletionSource<bool>();
            var menu = new ContextMenu { PlacementTarget = owner, Placement = PlacementMode.MousePoint };
            // Only overlay dashboards are offered, in dashboard selection order.
            foreach (var item in GraphicalDashPluginListModel.Instance.Items.Where(i => i.Metadata.IsOverlay).OrderForDashboardSelection())
            {
                var menuItem = new MenuItem { Header = item.Name };
                menuItem.Click += (s, e) => AddOverlay(item);
                menu.Items.Add(menuItem);
            }
            if (menu.Items.Count == 0)
                menu.Items.Add(new MenuItem { Header = "No overlay dashboard installed", IsEnabled = false });
            // The task completes when the menu closes, whether or not an item was clicked.
            menu.Closed += (s, e) => closed.TrySetResult(true);
            menu.IsOpen = true;
            return closed.Task;
        }

        public void RemovePart(OverlayLayoutPart part)
        {
            if (part == null)
                return;
            // Closing also removes the entry through Closed. The second Remove covers parts that
            // have no window.
            if (controllers.TryGetValue(part, out var controller))
                controller.Close();
            controllers.Remove(part);
            OverlayLayout.Parts.Remove(part);
        }

        /// <summary>
        /// Keeps the windows' current positions in the parts, saves the layout and lists the saved layouts again.
        /// </summary>
        public async Task SaveOverlay(Window owner)
        {
            // Current positions are copied first, so the saved file holds the placement on screen.
            foreach (var pair in controllers)
                pair.Key.WindowPositionSettings = pair.Value.GetWindowPositionSettings();
            OverlayLayout.Save();
            GraphicalDashPluginListModel.Instance.RefreshOverlayLayouts();
            await SHMessageBox.Show("Layout saved", "SimHub", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
