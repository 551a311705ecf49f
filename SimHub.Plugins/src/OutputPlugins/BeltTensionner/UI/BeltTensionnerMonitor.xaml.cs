/*
 * Dialog content that holds a BeltTensionnerSettings object in a dependency property, so the
 * markup loaded by InitializeComponent can bind to it; the constructor also sets ShowOk and the
 * dialog title.
 */
using SimHub.Plugins.UI;

namespace SimHub.Plugins.OutputPlugins.BeltTensionner.UI
{
    /// <summary>
    /// Logique d'interaction pour BeltTensionnerMonitor.xaml
    /// </summary>
    public partial class BeltTensionnerMonitor : SHDialogContentBase
    {
        /// <summary>
        /// Registered with a default of default(BeltTensionnerSettings) and no change callback, so
        /// a new value reaches the view only through bindings.
        /// </summary>
        public static readonly System.Windows.DependencyProperty BeltTensionnerSettingsProperty =
            System.Windows.DependencyProperty.Register(nameof(BeltTensionnerSettings), typeof(BeltTensionnerSettings), typeof(BeltTensionnerMonitor), new System.Windows.PropertyMetadata(default(BeltTensionnerSettings)));

        public BeltTensionnerSettings BeltTensionnerSettings
        {
            get { return (BeltTensionnerSettings)GetValue(BeltTensionnerSettingsProperty); }
            set { SetValue(BeltTensionnerSettingsProperty, value); }
        }

        public BeltTensionnerMonitor()
        {
            InitializeComponent();

            ShowOk = true;

            Title = "Belt Tensionner Monitor";
        }
    }
}
