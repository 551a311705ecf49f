/*
 * Code-behind for a dialog, hosted in the shared dialog base, that shows the audio output tuning
 * settings; the layout comes from the XAML, and the code only sets up the dialog's buttons and
 * title.
 */
using System.Windows;
using System.Windows.Controls;
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.ShakeItV3;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Vibration;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Audio
{
    /// <summary>
    /// Logique d'interaction pour AudioHLPassSettings.xaml
    /// </summary>
    public partial class AudioHLPassSettings : SHDialogContentBase
    {
        public AudioHLPassSettings()
        {
            this.InitializeComponent();
            // Only the OK button is turned on; no Cancel is shown.
            this.ShowOk = true;
            // The title is looked up by key, not hard-coded.
            this.Title = WelraLix.SLoc.GetValue("ShakeItSettings_OutputTuning");
        }
    }
}
