/*
 * Dialog for exporting a StandardDevicePreset as a template. OK is enabled only while the preset
 * reports itself valid, and the dialog also exposes an InstallPreset flag as a dependency
 * property.
 */
using SimHub.Plugins.DataPlugins.DataCore;
using SimHub.Plugins.UI;
using System.ComponentModel;
using System.Windows;

namespace SimHub.Plugins.Devices.UI
{
    public partial class ExportTemplateDialog : SHDialogContentBase
    {
        public static readonly DependencyProperty StandardDevicePresetProperty = DependencyProperty.Register(
           "StandardDevicePreset", typeof(StandardDevicePreset), typeof(ExportTemplateDialog), new PropertyMetadata(null, null));

        public static readonly DependencyProperty InstallPresetProperty = DependencyProperty.Register("InstallPreset", typeof(bool), typeof(ExportTemplateDialog), new PropertyMetadata(false));

        public ExportTemplateDialog()
        {
            InitializeComponent();
            ShowOk = true;
            ShowCancel = true;
            Title = "Template export";
        }

        protected override void Showing()
        {
            // StandardDevicePreset must be set before the dialog is shown. The OK state is
            // computed once here and then recomputed on every PropertyChanged the preset raises.
            IsOkEnabled = StandardDevicePreset.IsValid();

            StandardDevicePreset.PropertyChanged += StandardDevicePreset_PropertyChanged;
        }

        private void StandardDevicePreset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsOkEnabled = StandardDevicePreset.IsValid();
        }


        public StandardDevicePreset StandardDevicePreset
        {
            get => (StandardDevicePreset)GetValue(StandardDevicePresetProperty);
            set => SetValue(StandardDevicePresetProperty, value);
        }

        private void GenerateID_Click(object sender, RoutedEventArgs e)
        {
            // GenerateId acts on the preset itself; any PropertyChanged it raises re-runs the
            // validity check.
            StandardDevicePreset.GenerateId();
        }

        public bool InstallPreset
        {
            get => (bool)GetValue(InstallPresetProperty);
            set => SetValue(InstallPresetProperty, value);
        }
    }
}
