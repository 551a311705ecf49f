using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Audio
{
    /// <summary>
    /// The "Monitor" view AudioOutputStatus opens in its own window: a plain control showing the
    /// audio output it is given as DataContext.
    /// </summary>
    public class AudioChannelsPreviewWindow : UserControl { }
}
