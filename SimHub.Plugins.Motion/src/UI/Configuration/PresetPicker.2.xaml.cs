/*
 * Dialog content for choosing a MotionHardwarePreset from a bound collection. OK is enabled only
 * while a preset is selected. Both the SelectedPreset change callback and the constructor run
 * SelectedPresetChanged to keep that rule. Double-clicking an item selects it and presses OK.
 * Cancel clears the selection before closing, so a caller reading SelectedPreset afterwards gets
 * null.
 */
using SimHub.Plugins.Motion.MotionPresets;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SimHub.Plugins.Motion.UI.Configuration
{
    /// <summary>
    /// Logique d'interaction pour PresetPicker.xaml
    /// </summary>
    public partial class PresetPicker : SHDialogContentBase
    {
        public static readonly DependencyProperty PresetsProperty =
          DependencyProperty.Register("Presets", typeof(ObservableCollection<MotionHardwarePreset>), typeof(PresetPicker),
          new PropertyMetadata(null));

        /// <summary>
        /// The change callback keeps IsOkEnabled in step with the selection each time it changes.
        /// </summary>
        public static readonly DependencyProperty SelectedPresetProperty =
          DependencyProperty.Register("SelectedPreset", typeof(MotionHardwarePreset), typeof(PresetPicker),
          new PropertyMetadata(null, (d, e) => (d as PresetPicker).SelectedPresetChanged()));

        public PresetPicker()
        {
            this.InitializeComponent();
            ShowOk = true;
            ShowCancel = true;
            // The default value of null does not fire the change callback, so the initial state is
            // applied here: OK starts disabled.
            this.SelectedPresetChanged();
            Title = "Presets";
        }

        public ObservableCollection<MotionHardwarePreset> Presets
        {
            get { return (ObservableCollection<MotionHardwarePreset>)GetValue(PresetsProperty); }
            set { SetValue(PresetsProperty, value); }
        }

        public MotionHardwarePreset SelectedPreset
        {
            get { return (MotionHardwarePreset)GetValue(SelectedPresetProperty); }
            set { SetValue(SelectedPresetProperty, value); }
        }
        private void SelectedPresetChanged()
        {
            IsOkEnabled = SelectedPreset != null;
        }
        private void ItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The clicked element's DataContext is taken as the preset; if the sender is not a
            // FrameworkElement or its context is not a preset, the selection becomes null. Setting
            // it also updates IsOkEnabled through the callback.
            SelectedPreset = (sender as FrameworkElement)?.DataContext as MotionHardwarePreset;
            // With no preset found, the dialog stays open.
            if (SelectedPreset!=null)
            {
                Dialog.SimulateOk();
            }
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            // Cleared first so a cancelled dialog never reports a selection.
            this.SelectedPreset = null;
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }
    }
}
