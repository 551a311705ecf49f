/*
 * Dialog for choosing one or more target monitors, with a MultiMonitorChoice dependency property.
 * The chosen monitors are stored in Result when OK is pressed. OK starts disabled, and the
 * selection-changed handler enables it only while the selection holds at least one monitor.
 */
using System.Windows;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using TaltaZa.MonitorExtendedInfos;
using WelraLix;
using System.Linq;

using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    /// <summary>
    /// Logique d'interaction pour ScreenPickerDialogMulti.xaml
    /// </summary>
    public partial class ScreenPickerDialogMulti
    {
        /// <summary>
        /// Registered with a null default, so MultiMonitorChoice stays null until a caller or
        /// binding sets it.
        /// </summary>
        public static readonly DependencyProperty MultiMonitorChoiceProperty = DependencyProperty.Register("MultiMonitorChoice", typeof(MultiMonitorChoice), typeof(ScreenPickerDialogMulti), new PropertyMetadata(null));

        public MultiMonitorChoice MultiMonitorChoice
        {
            get { return (MultiMonitorChoice)this.GetValue(MultiMonitorChoiceProperty); }
            set { this.SetValue(MultiMonitorChoiceProperty, value); }
        }
        public ScreenPickerDialogMulti()
        {
            this.InitializeComponent();
            this.ShowOk = true;
            this.ShowCancel = true;
            // OK stays disabled until the selection handler sees a non-empty selection.
            this.IsOkEnabled = false;
        }

        public override ITranslatableString TranslatableTitle { get; set; } = SLoc.GetTranslatableString(
        "ScreenPickerDialog_WindowTitle_ChooseTargetScreen",
        "Choose target screen");

        public List<Monitor> Result { get; private set; }

        /// <summary>
        /// Result is assigned even when the selection is empty; the method then returns false, and
        /// true only when at least one monitor is selected.
        /// </summary>
        public override bool Ok()
        {
            this.Result = sp.GetSelection();
            return sp.GetSelection().Any();
        }

        /// <summary>
        /// Re-checks the selection on every change, so OK is disabled again if the selection
        /// becomes empty.
        /// </summary>
        private void sp_SelectionChanged(object sender, RoutedEventArgs e)
        {
            this.IsOkEnabled = sp.GetSelection().Any();
        }
    }
}
