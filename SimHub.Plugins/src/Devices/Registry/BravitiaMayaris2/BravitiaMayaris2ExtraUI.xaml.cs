/*
 * Lets the user edit the OLED labels of a BravitiaMayaris2LedModuleSettings, which creates this
 * control through GetExtraSectionEditor with itself assigned. The click handler opens an
 * OledLabelsEditor on the object JsonClone returns for ExtraSettings. Only when the dialog returns
 * OK does it assign that object back and call ApplyTexts, which queues the labels to the device.
 */
using System.Windows;
using System.Windows.Controls;
using TaltaZa;

namespace SimHub.Plugins.Devices.Registry.BravitiaMayaris2
{
    public partial class BravitiaMayaris2ExtraUI : UserControl
    {
        public BravitiaMayaris2ExtraUI()
        {
            InitializeComponent();
        }

        public BravitiaMayaris2LedModuleSettings BravitiaMayaris2LedModuleSettings
        {
            get => (BravitiaMayaris2LedModuleSettings)GetValue(BravitiaMayaris2LedModuleSettingsProperty);
            set => SetValue(BravitiaMayaris2LedModuleSettingsProperty, value);
        }
        public BravitiaMayaris2ExtraSettings BravitiaMayaris2ExtraSettings
        {
            get => (BravitiaMayaris2ExtraSettings)GetValue(BravitiaMayaris2ExtraSettingsProperty);
            set => SetValue(BravitiaMayaris2ExtraSettingsProperty, value);
        }

        public static readonly DependencyProperty BravitiaMayaris2LedModuleSettingsProperty = DependencyProperty.Register(nameof(BravitiaMayaris2LedModuleSettings), typeof(BravitiaMayaris2LedModuleSettings), typeof(BravitiaMayaris2ExtraUI), new PropertyMetadata(null));
        public static readonly DependencyProperty BravitiaMayaris2ExtraSettingsProperty = DependencyProperty.Register(nameof(BravitiaMayaris2ExtraSettings), typeof(BravitiaMayaris2ExtraSettings), typeof(BravitiaMayaris2ExtraUI), new PropertyMetadata(null));

        private async void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {
            // The dialog edits this returned object, not the ExtraSettings reference. It is typed
            // as object, so the cast below throws unless it is a BravitiaMayaris2ExtraSettings.
            var clone = BravitiaMayaris2LedModuleSettings.ExtraSettings.JsonClone<object>();
            var dialog = new OledLabelsEditor
            {
                BravitiaMayaris2ExtraSettings = (BravitiaMayaris2ExtraSettings)clone
            };
            // Any result other than OK drops the edited object. ExtraSettings then keeps
            // referencing its previous object and no texts are queued.
            if (await dialog.ShowDialogWindowAsync(this) == System.Windows.Forms.DialogResult.OK)
            {
                BravitiaMayaris2LedModuleSettings.ExtraSettings = clone;
                BravitiaMayaris2LedModuleSettings.ApplyTexts();
            }
        }
    }
}
