/*
 * Dialog content for editing one ColorCorrectionSettings object, which is held in a dependency
 * property for XAML binding, together with a ShowBrightness flag that stays false unless a caller
 * sets it.
 */
using SimHub.Plugins.UI;
using Simhub.Plugins.SimuLight.Core.Colors;
using System.Windows;


namespace Simhub.Plugins.SimuLight.UI
{
    /// <summary>
    /// Interaction logic for ColorCorrectionSettingsEditor.xaml
    /// </summary>
    public partial class ColorCorrectionSettingsEditor : SHDialogContentBase
    {
        public static readonly DependencyProperty ColorCorrectionSettingsProperty = DependencyProperty.Register("ColorCorrectionSettings", typeof(ColorCorrectionSettings), typeof(ColorCorrectionSettingsEditor),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ShowBrightnessProperty = DependencyProperty.Register("ShowBrightness", typeof(bool), typeof(ColorCorrectionSettingsEditor),
            new PropertyMetadata(false));

        /// <summary>
        /// ShowOk is set after InitializeComponent, so the hosting dialog shows an OK button.
        /// </summary>
        public ColorCorrectionSettingsEditor()
        {
            this.InitializeComponent();
            ShowOk = true;
        }

        public ColorCorrectionSettings ColorCorrectionSettings
        {
            get { return (ColorCorrectionSettings)GetValue(ColorCorrectionSettingsProperty); }
            set { SetValue(ColorCorrectionSettingsProperty, value); }
        }

        public bool ShowBrightness
        {
            get { return (bool)GetValue(ShowBrightnessProperty); }
            set { SetValue(ShowBrightnessProperty, value); }
        }

        /// <summary>
        /// Fixed title that the hosting dialog shows.
        /// </summary>
        public override string Title
        {
            get
            {
                return "Color correction";
            }
        }
    }
}
