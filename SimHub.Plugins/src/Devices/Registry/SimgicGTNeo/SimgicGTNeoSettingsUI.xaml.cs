/*
 * WPF control whose code-behind only loads its XAML and exposes one dependency property,
 * GTNeoLedModuleSettings. It is typed as GridBrows.IAbsoluteEncodersSettings and stays null until
 * a caller assigns it, as the value the markup can bind to.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Devices.Registry.SimgicGTNeo
{
    /// <summary>
    /// Interaction logic for SimgicGTNeoSettingsUI.xaml
    /// </summary>
    public partial class SimgicGTNeoSettingsUI : UserControl
    {
        public SimgicGTNeoSettingsUI()
        {
            InitializeComponent();
        }

        public GridBrows.IAbsoluteEncodersSettings GTNeoLedModuleSettings
        {
            get => (GridBrows.IAbsoluteEncodersSettings)GetValue(GTNeoLedModuleSettingsProperty);
            set => SetValue(GTNeoLedModuleSettingsProperty, value);
        }

        public static readonly DependencyProperty GTNeoLedModuleSettingsProperty = DependencyProperty.Register(nameof(GTNeoLedModuleSettings), typeof(GridBrows.IAbsoluteEncodersSettings), typeof(SimgicGTNeoSettingsUI), new PropertyMetadata(null));
    }
}
