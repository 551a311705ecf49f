/*
 * Code-behind for a preview of vibration channels; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Vibration
{
    /// <summary>
    /// Logique d'interaction pour VibrationChannelsPreview.xaml
    /// </summary>
    public partial class VibrationChannelsPreview : UserControl
    {
        public VibrationChannelsPreview()
        {
            InitializeComponent();
        }
    }
}
