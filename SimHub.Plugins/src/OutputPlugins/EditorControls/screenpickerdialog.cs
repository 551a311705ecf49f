/*
 * A dialog that asks the user to choose a target monitor and exposes the choice as
 * SelectedMonitor. The OK button starts disabled. A property-changed callback enables it whenever
 * a monitor is selected and disables it again when the selection is cleared. Ok accepts only when
 * a monitor is set. Double-clicking a screen in the picker confirms and closes in one step.
 */
using System.Windows;
using System.Windows.Controls;
using WelraLix;
using SolnoLio;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    /// <summary>
    /// Logique d'interaction pour ScreenPickerDialog.xaml
    /// </summary>
    public partial class ScreenPickerDialog : SHDialogContentBase
    {
        public static readonly DependencyProperty SelectedMonitorProperty =
            DependencyProperty.Register("SelectedMonitor", typeof(TaltaZa.MonitorExtendedInfos.Monitor), typeof(ScreenPickerDialog),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedScreenChanged));

        /// <summary>
        /// Runs on every change, including a reset to null, so IsOkEnabled always follows the
        /// selection.
        /// </summary>
        private static void SelectedScreenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ScreenPickerDialog).IsOkEnabled = (d as ScreenPickerDialog).SelectedMonitor != null;
        }

        public override ITranslatableString TranslatableTitle { get; set; } = SLoc.GetTranslatableString("ScreenPickerDialog_WindowTitle_ChooseTargetScreen", "Choose target screen");

        public ScreenPickerDialog()
        {
            InitializeComponent();

            ShowOk = true;
            ShowCancel = true;
            // Disabled at open because no monitor has been chosen yet.
            IsOkEnabled = false;
        }

        public TaltaZa.MonitorExtendedInfos.Monitor SelectedMonitor
        {
            get { return (TaltaZa.MonitorExtendedInfos.Monitor)GetValue(SelectedMonitorProperty); }
            set { SetValue(SelectedMonitorProperty, value); }
        }

        public override bool Ok()
        {
            return SelectedMonitor != null;
        }

        private void ScreenPicker_ScreenDoubleClick(object sender, TaltaZa.MonitorExtendedInfos.Monitor e)
        {
            // The result is set to OK here before closing, so a double-click counts as confirming.
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }
    }
}
