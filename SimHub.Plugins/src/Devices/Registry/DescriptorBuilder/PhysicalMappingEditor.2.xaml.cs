/*
 * Dialog content for checking a LedsFeature's logical-to-physical LED mappings. The LedsFeature
 * dependency property supplies the feature that the XAML binds to. OkAsync decides whether the
 * dialog may be accepted when mappings are missing. A click handler flips the encoder pointer flag
 * on the PhysicalMapping behind the clicked element.
 */
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    using SimHub.Plugins.Styles;

    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Logique d'interaction pour PhysicalMappingEditor.xaml
    /// </summary>
    public partial class PhysicalMappingEditor : SimHub.Plugins.UI.SHDialogContentBase
    {

        public PhysicalMappingEditor()
        {
            InitializeComponent();
            // The constructor turns on the OK button so that accepting the dialog goes through
            // OkAsync.
            ShowOk = true;
            Title = "Logical to phyiscal mapping";
        }

        public static readonly DependencyProperty LedsFeatureProperty =
            DependencyProperty.Register("LedsFeature",
                                        typeof(LEDS.LedsFeature),
                                        typeof(PhysicalMappingEditor));

        public LEDS.LedsFeature LedsFeature
        {
            get => (LEDS.LedsFeature)GetValue(LedsFeatureProperty);
            set => SetValue(LedsFeatureProperty, value);
        }

        /// <summary>
        /// Returns true when there are no missing mappings. Otherwise it warns with the count and
        /// returns true only on OK; for example, 3 missing mappings shows "3 mapping(s) are
        /// missing", and Cancel returns false. LedsFeature must already be set, since it is read
        /// without a null check.
        /// </summary>
        public override async Task<bool> OkAsync()
        {
            if (LedsFeature.PhysicalLedsMappings.MissingMappings.Count > 0)
            {
                var result = await SHMessageBox.Show(
                    $"{LedsFeature.PhysicalLedsMappings.MissingMappings.Count} mapping(s) are missing.\r\n" +
                    "Some leds or buttons might not work correctly. \r\n\r\n" +
                    "Do you you want to continue anyway ?", "Missing mappings", MessageBoxButton.OKCancel, MessageBoxImage.Error);

                if (result != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }
            }
            return true;
        }

        private void EncoderModeClick_Click(object sender, RoutedEventArgs e)
        {
            // The mapping is taken from the clicked element's data context; when no
            // PhysicalMapping is obtained, the click changes nothing.
            var mapping = (sender as FrameworkElement).GetDataContext<LEDS.PhysicalMapping>();
            if (mapping != null)
            {
                mapping.IsEncoderPointer = !mapping.IsEncoderPointer;
            }
        }
    }
}
