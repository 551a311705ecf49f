using System;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// What the web dashboards use of the model: its json, and the steps of each update (options,
    /// variables, the screen of the game mode, the shown screen's items with a step run after each
    /// item, the LEDs).
    /// </summary>
    public partial class EditorModel
    {
        public bool SaveBindings { get; set; }

        public bool IsWebLoading { get; set; }

        private DashboardScreenState screenState;

        /// <summary>
        /// The dashboard as its file holds it (see Save).
        /// </summary>
        public string GetJson(bool indented)
        {
            Dashboard.IsSerializing = true;
            try
            {
                return JsonConvert.SerializeObject(Dashboard, indented ? Formatting.Indented : Formatting.None, ItemTypeWriter.Settings);
            }
            finally
            {
                Dashboard.IsSerializing = false;
            }
        }

        /// <summary>
        /// Writes the dashboard to its file, first naming the images that have none (see
        /// DashboardImage.HasInternalData). A light save (Ctrl+S) marks lastSaveIsLight, so closing
        /// the file runs a full one; a full save also writes the dashboard's preview beside it
        /// (its first screen, "&lt;file&gt;.png", which the web part shows) and clears the mark.
        /// </summary>
        public void Save(bool savethumbnails)
        {
            foreach (var image in Dashboard.Images.Where(i => i.HasInternalData()))
            {
                if (string.IsNullOrEmpty(image.Name))
                    image.Name = Dashboard.GetNewName(image, Dashboard.Images, i => i.Name, "Image");
                if (string.IsNullOrEmpty(image.Extension))
                    image.Extension = ".png";
            }
            Save();
            lastSaveIsLight = !savethumbnails;
            if (savethumbnails && Dashboard.Screens.Count > 0)
            {
                // Rendered as ScreensOverview exports a screen, on the UI thread when there is one
                // (the web part saves from its own threads).
                var render = new Action(() =>
                {
                    var screen = Dashboard.Screens[0];
                    var size = new Size(Dashboard.BaseWidth, Dashboard.BaseHeight);
                    var rendering = new DashHostRendering { DataContext = this, Width = size.Width, Height = size.Height, ShownScreen = screen };
                    rendering.Measure(size);
                    rendering.Arrange(new Rect(size));
                    rendering.UpdateLayout();
                    ImageCapturer.SaveToPng(rendering, FileName + ".png");
                });
                var dispatcher = Application.Current?.Dispatcher;
                if (dispatcher == null || dispatcher.CheckAccess())
                    render();
                else
                    dispatcher.Invoke(render);
            }
        }

        /// <summary>
        /// The options the update runs with: the formulas read the running plugin manager's properties.
        /// </summary>
        public void UpdateOptions(Dashboard dashboard)
        {
            dashboard.FormulaEngine.PluginManager = PluginManager.Instance;
        }

        /// <summary>
        /// Computes the variables of a container that are due in this step (before or after the
        /// screen roles); those evaluated only once keep their first value, and a variable of the
        /// parent container with the same name takes over where the variable allows it. With no
        /// container given (the web step), the dashboard's own variables are computed.
        /// </summary>
        public void UpdateVariables(Dashboard dashboard, VariablesContainer variables, VariablesContainer parentVariables, bool beforeScreenRoles)
        {
            foreach (var variable in (variables ?? dashboard.Variables)?.DashboardVariables.ToList() ?? new System.Collections.Generic.List<DashboardFormulaVariable>())
            {
                if (variable.EvaluateBeforeScreenRoles != beforeScreenRoles || (variable.EvaluateOnlyOnce && variable.Evaluated))
                    continue;
                var parent = variable.OverrideWithParentDashboardVariableWhenAvailable
                    ? parentVariables?.DashboardVariables.FirstOrDefault(i => i.VariableName == variable.VariableName)
                    : null;
                variable.CurrentValue = parent != null ? parent.CurrentValue : dashboard.FormulaEngine.ParseValue(variable.ValueExpression, () => variable.VariableName);
                variable.Evaluated = true;
            }
        }

        /// <summary>
        /// Follows the game's mode (idle, in game, in the pits): when it changes, the screen shown
        /// is remembered for the mode left, and the screen last shown in the new mode comes back.
        /// </summary>
        public void CheckGameModeScreen(GameReaderCommon.GameData data)
        {
            var state = screenState ?? (screenState = new DashboardScreenState { Dashboard = Dashboard });
            var mode = !data.GameRunning || data.NewData == null ? DashboardMode.Idle
                : data.NewData.IsInPit > 0 || data.NewData.IsInPitLane > 0 ? DashboardMode.Pit : DashboardMode.Game;
            if (mode == state.LastMode)
                return;
            var left = GetModeScreen(state, state.LastMode);
            if (left != null)
                left.Screen = Dashboard.SelectedScreen;
            state.SetLastMode(mode);
            var back = GetModeScreen(state, mode)?.Screen;
            if (back != null)
                Dashboard.GotoScreen(back.ScreenId, false);
        }

        private static DashboardScreenStateItem GetModeScreen(DashboardScreenState state, DashboardMode mode)
        {
            switch (mode)
            {
                case DashboardMode.Idle: return state.LastIdleScreen;
                case DashboardMode.Game: return state.LastIngameScreen;
                case DashboardMode.Pit: return state.LastPitScreen;
                case DashboardMode.Indeterminate: return state.LastIndeterminateScreen;
                default: return null;
            }
        }

        /// <summary>
        /// Computes the shown screen's items from the current data, as each data update does, and
        /// runs postAction after each computed item.
        /// </summary>
        public void UpdateDataInternal(GameReaderCommon.GameData data, Action<IBindable> postAction)
        {
            Dashboard.SelectedScreen?.UpdateItems(data, postAction);
        }

        /// <summary>
        /// Sends the LED colours that the items set during the update to the device. No LED item of
        /// this model is built (DeviceLedsControlItem stays out), so a dashboard has none to send.
        /// </summary>
        public void CommitLeds()
        {
        }
    }
}
