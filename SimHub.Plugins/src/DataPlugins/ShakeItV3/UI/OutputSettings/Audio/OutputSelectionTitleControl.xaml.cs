/*
 * Code-behind for the audio output title area, whose link button opens the Windows Sound control
 * panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Audio
{
    /// <summary>
    /// Logique d'interaction pour OutputSelectionTitleControl.xaml
    /// </summary>
    public partial class OutputSelectionTitleControl : UserControl
    {
        public OutputSelectionTitleControl()
        {
            InitializeComponent();
        }

        private void SHLinkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starting mmsys.cpl opens the system Sound settings. Any failure to launch is
                // swallowed, so the click then simply does nothing.
                System.Diagnostics.Process.Start("mmsys.cpl");
            }
            catch { }
        }
    }
}
