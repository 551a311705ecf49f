/*
 * A dialog for choosing a formula function and returning its call syntax. The list combines the
 * engine's predefined functions with one generated entry for each opponent data key of the current
 * game, sorted by name. Typing in the filter restarts a 100 ms timer. When the timer fires, the
 * list is rebuilt from the matching entries only. A double-click or OK stores the selected entry's
 * Syntax in Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    /// <summary>
    /// Interaction logic for FunctionPicker.xaml
    /// </summary>
    public partial class FunctionPicker : SHDialogContentBase
    {
        public override string Title => WelraLix.SLoc.GetValue("FunctionPicker_WindowTitle_NcalcFunctionsList", "Functions list");
        public DispatcherTimer DispatcherTimer { get; private set; }

        public DispatcherTimer RefreshTimer { get; private set; }

        /// <summary>
        /// The timer runs once per burst of typing: it disables itself before refreshing, and it
        /// runs again only after the next keystroke re-enables it.
        /// </summary>
        private void RefreshTimer_Tick(object sender, System.EventArgs e)
        {
            RefreshTimer.IsEnabled = false;
            Refresh();
        }

        /// <summary>
        /// Case-insensitive substring match against name, description or syntax. A blank or
        /// whitespace-only filter matches every entry.
        /// </summary>
        private bool ContainsFilter(string text, FormulaPropertyEntry item)
        {
            return string.IsNullOrWhiteSpace(text) ||
                   item.Name.ToLower().Contains(text.ToLower()) ||
                   item.Description.ToLower().Contains(text.ToLower()) ||
                   item.Syntax.ToLower().Contains(text.ToLower());
        }

        public void Refresh()
        {
                lstProperties.ItemsSource =
                    availableFunctions.Where(
                        i => false
                             || ContainsFilter(PropertiesFilter.Text, i)
                        ).OrderBy(i => i.Name).ToList();


        }
        private List<FormulaPropertyEntry> availableFunctions;

        public FunctionPicker()
        {
            InitializeComponent();
            ShowOk = true;
            ShowCancel = true;

            var predefinedFunctionsList = NCalcEngineBase.AvailableFunctions.ToList();

            var gameSpecificDrivers = PluginManager.Instance.GameManager.GetOpponentsGameSpecificDataKeys();

            // For a key such as Gear, the entry is named "drivergamespecificdata (Gear)" and has
            // the syntax "drivergamespecificdata(raceposition, 'Gear')".
            foreach (var gameSpecificDriverField in gameSpecificDrivers)
            {
                predefinedFunctionsList.Add(
                                            new FormulaPropertyEntry(
                                                           "drivergamespecificdata (" + gameSpecificDriverField + ")",
                                                           "drivergamespecificdata(raceposition, '" + gameSpecificDriverField + "')",
                                                           "Returns for the race position the telemetry field '" + gameSpecificDriverField + "' or null (" + PluginManager.Instance.GameManager.GameDisplayName + " only)"));
            }

            availableFunctions = predefinedFunctionsList.OrderBy(i => i.Name).ToList();

            lstProperties.ItemsSource = availableFunctions;

            // Switching the timer off and on again restarts its interval, so the refresh waits
            // until 100 ms after the last keystroke.
            PropertiesFilter.TextChanged += (a, b) => { RefreshTimer.IsEnabled = false; RefreshTimer.IsEnabled = true; };
            PropertiesFilter.KeyUp += (a, b) => { RefreshTimer.IsEnabled = false; RefreshTimer.IsEnabled = true; };

            RefreshTimer = new DispatcherTimer();
            RefreshTimer.Interval = System.TimeSpan.FromSeconds(0.1);
            // The handler is attached through a weak event, so the running timer does not keep the
            // dialog alive.
            WeakEventManager<DispatcherTimer, EventArgs>.AddHandler(RefreshTimer, "Tick", RefreshTimer_Tick);
        }

        public string Result { get; private set; }

        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Closes the dialog right away with the double-clicked entry's syntax.
            Result = (lstProperties.SelectedItem as FormulaPropertyEntry).Syntax;
            Dialog.Close();
        }

        public override bool Ok()
        {
            // With nothing selected, Result becomes null.
            Result = (lstProperties.SelectedItem as FormulaPropertyEntry)?.Syntax;
            return true;
        }
    }
}
