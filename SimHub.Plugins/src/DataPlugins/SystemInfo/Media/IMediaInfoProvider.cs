/*
 * Media information source with a name, a polling rate, settings saved to and loaded from a named
 * file, and a WPF control for editing them.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.SystemInfo.Media
{
    public interface IMediaInfoProvider
    {
        MediaInfo GetMediaInfos();

        string Name { get; }

        int GetPollingRate();

        void SaveSettings(string fileName);

        void LoadSettings(string fileName);

        Control SettingsControl { get; }
    }
}
