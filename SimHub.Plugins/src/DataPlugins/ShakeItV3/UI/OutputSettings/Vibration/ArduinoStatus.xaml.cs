/*
 * Code-behind for an Arduino status control; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Vibration
{
    /// <summary>
    /// Logique d'interaction pour ArduinoStatus.xaml
    /// </summary>
    public partial class ArduinoStatus : UserControl
    {
        public ArduinoStatus()
        {
            InitializeComponent();
        }
    }
}
