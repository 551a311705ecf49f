/*
 * Code-behind that only loads the GIMax settings XAML; the settings are bound through DataContext.
 */
namespace SimHub.Plugins.OutputPlugins.CommonDevices.UI
{
    using System.Windows.Controls;

    /// <summary>
    /// Logique d'interaction pour GIMaxSettingsUI.xaml
    /// </summary>
    public partial class GIMaxSettingsUI : UserControl
    {
        public GIMaxSettingsUI()
        {
            InitializeComponent();
        }
    }
}
