/*
 * Code-behind for the gear indicator settings view: the constructor only loads the XAML, and
 * GIMaxDevice sets the settings object as DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.UI
{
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
