/*
 * Dialog code-behind for editing how the logical LEDs of a given LedsFeature map to physical ones.
 * Pressing OK counts the feature's missing mappings and, if any remain, asks the user whether to
 * continue. A click handler toggles a mapping's encoder-pointer flag.
 */
using System.Windows;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System.Threading.Tasks;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public partial class PhysicalMappingEditor
    {
        /// <summary>
        /// Defaults to null; it must be set before OK is pressed, because OkAsync reads it without
        /// a check.
        /// </summary>
        public static readonly DependencyProperty LedsFeatureProperty =
            DependencyProperty.Register("LedsFeature", typeof(LedsFeature), typeof(PhysicalMappingEditor), new PropertyMetadata(null));

        public PhysicalMappingEditor()
        {
            InitializeComponent();

            ShowOk = true;
            Title = "Logical to phyiscal mapping";
        }

        public LedsFeature LedsFeature
        {
            get => (LedsFeature)GetValue(LedsFeatureProperty);
            set => SetValue(LedsFeatureProperty, value);
        }

        public override async Task<bool> OkAsync()
        {
            if (LedsFeature.PhysicalLedsMappings.MissingMappings.Count > 0)
            {
                // Only an OK answer continues; any other answer returns false and rejects the OK.
                if (await SHMessageBox.Show($"{LedsFeature.PhysicalLedsMappings.MissingMappings.Count} mapping(s) are missing.\r\nSome leds or buttons might not work correctly. \r\n\r\nDo you you want to continue anyway ?",
                                            "Missing mappings", MessageBoxButton.OKCancel, MessageBoxImage.Hand) != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }
            }

            return true;
        }

        private void EncoderModeClick_Click(object sender, RoutedEventArgs e)
        {
            // The mapping comes from the clicked element's data context; clicks on elements
            // without a PhysicalMapping are ignored.
            if (sender is FrameworkElement fe &&
                fe.GetDataContext<PhysicalMapping>() is PhysicalMapping mapping)
            {
                mapping.IsEncoderPointer = !mapping.IsEncoderPointer;
            }
        }
    }
}
