/*
 * Code-behind for the vibration pad status view; all content and bindings come from its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.ShakeItV3;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Vibration
{
    /// <summary>
    /// Logique d'interaction pour VibrationPadStatus.xaml
    /// </summary>
    public partial class VibrationPadStatus : UserControl
    {
        public VibrationPadStatus()
        {
            this.InitializeComponent();
        }
    }
}
