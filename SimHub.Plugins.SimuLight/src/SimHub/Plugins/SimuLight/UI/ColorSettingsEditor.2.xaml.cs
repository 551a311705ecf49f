/*
 * Dialog content that holds the plugin settings, the scene correction settings, the color
 * correction settings and a ColorProcessor as bindable dependency properties, each null until a
 * caller sets it. Its one handler opens a SceneSensingEditor on the same data context as this
 * dialog, so both edit the same object. Its title is the same "Color correction" text that
 * ColorCorrectionSettingsEditor uses.
 */
using SimHub.Plugins.UI;
using Simhub.Plugins.SimuLight.Core.Colors;
using Simhub.Plugins.SimuLight.Models;
using System.Windows;

namespace Simhub.Plugins.SimuLight.UI
{
    /// <summary>
    /// Interaction logic for ColorSettingsEditor.xaml
    /// </summary>
    public partial class ColorSettingsEditor : SHDialogContentBase
    {
        /// <summary>
        /// The property is registered as SimulightSettings while its type is SimuLightSettings, so
        /// bindings must use the registered spelling.
        /// </summary>
        public static readonly DependencyProperty SimulightSettingsProperty = DependencyProperty.Register("SimulightSettings", typeof(SimuLightSettings), typeof(ColorSettingsEditor),
            new PropertyMetadata(null));

        public static readonly DependencyProperty SceneCorrectionSettingsProperty = DependencyProperty.Register("SceneCorrectionSettings", typeof(SceneCorrectionSettings), typeof(ColorSettingsEditor),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ColorCorrectionSettingsProperty = DependencyProperty.Register("ColorCorrectionSettings", typeof(ColorCorrectionSettings), typeof(ColorSettingsEditor),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ColorProcessorProperty = DependencyProperty.Register("ColorProcessor", typeof(ColorProcessor), typeof(ColorSettingsEditor),
            new PropertyMetadata(null));

        /// <summary>
        /// Setting ShowOk after InitializeComponent gives the hosting dialog an OK button.
        /// </summary>
        public ColorSettingsEditor()
        {
            this.InitializeComponent();
            ShowOk = true;
        }

        public SimuLightSettings SimulightSettings
        {
            get { return (SimuLightSettings)GetValue(SimulightSettingsProperty); }
            set { SetValue(SimulightSettingsProperty, value); }
        }

        public SceneCorrectionSettings SceneCorrectionSettings
        {
            get { return (SceneCorrectionSettings)GetValue(SceneCorrectionSettingsProperty); }
            set { SetValue(SceneCorrectionSettingsProperty, value); }
        }

        public ColorCorrectionSettings ColorCorrectionSettings
        {
            get { return (ColorCorrectionSettings)GetValue(ColorCorrectionSettingsProperty); }
            set { SetValue(ColorCorrectionSettingsProperty, value); }
        }

        public ColorProcessor ColorProcessor
        {
            get { return (ColorProcessor)GetValue(ColorProcessorProperty); }
            set { SetValue(ColorProcessorProperty, value); }
        }

        public override string Title
        {
            get
            {
                return "Color correction";
            }
        }


        /// <summary>
        /// The nested editor gets this dialog's DataContext object itself, so changes made there
        /// apply to the object seen here. This control is passed as the owner of the new dialog.
        /// </summary>
        private void editArea_click(object sender, RoutedEventArgs e)
        {
            var editor = new SceneSensingEditor() { DataContext = DataContext };
            editor.ShowDialog(this, null, false);
        }
    }
}
