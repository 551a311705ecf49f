/*
 * WPF user control that exposes an ACRSettings object through a dependency property, so the
 * control's XAML can bind to the settings it displays.
 */
using System.Windows;
using System.Windows.Controls;

namespace ACSharedMemory
{
    /// <summary>
    /// Interaction logic for ACRGameSettingsUI.xaml
    /// </summary>
    public partial class ACRGameSettingsUI : UserControl
    {
        /// <summary>
        /// The default value is null, so bindings see no settings until a caller assigns one.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register("Settings", typeof(ACRSettings), typeof(ACRGameSettingsUI), new PropertyMetadata(null));
        public ACRGameSettingsUI()
        {
            InitializeComponent();
        }
        public ACRSettings Settings
        {
            get { return (ACRSettings)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }
    }
}
