// Written for the control remapper: the rest of ControlMapperPlugin, its screen in the
// main window (RemapperSettingsUI over the plugin's settings and worker).
using System.Windows.Controls;
using SimHub.Plugins.OutputPlugins.ControlRemapper.UI;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper
{
    public partial class ControlMapperPlugin : IWPFSettingsV2
    {
        public System.Windows.Media.ImageSource PictureIcon => this.ToIcon(SimHub.Plugins.Resources.PluginIcons.gamepad);

        public string LeftMenuTitle => "Controls mapper";

        public Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            return new RemapperSettingsUI(controlMapperPluginSettings, remapperWorker);
        }
    }
}
