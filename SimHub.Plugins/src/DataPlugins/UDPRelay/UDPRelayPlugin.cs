/*
 * Registers a plugin with the host and hands its settings work to a WPF settings control, created
 * on demand and kept in a field; SaveSettings forwards to that control's End, and Init and End do
 * nothing.
 */
using System.Windows.Controls;
using log4net;
using Newtonsoft.Json;
using SimHub.Plugins;
using SimHub.Plugins.Styles;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.UDPRelay {
    [PluginDescription("The UDP Relay plugin allows to receive UDP data from a game (like codemaster) and send it to multiple targets.")]
    [PluginAuthor("SimHub")]
    [NoAutoEnablePlugin]
    [PluginName("UDP Relay")]
    [CertifiedPlugin]
    public class UDPRelayPlugin : IPlugin, IWPFSettings, IMainMenu, IWPFSettingsV2, ISettingPlugin, ILimitedUIWidth {
        /// <summary>
        /// Set only by GetWPFSettingsControl, so SaveSettings needs that method to have run first.
        /// </summary>
        private UDPRelaySettings settingsControl;
        public string LeftMenuTitle {
            get {
                return null;
            }
        }

        public PluginManager PluginManager { get; set; }

        public int Priority {
            get {
                return 100;
            }
        }

        public string IconName {
            get {
                return null;
            }
        }

        public System.Windows.Media.ImageSource PictureIcon {
            get {
                return SimHub.Plugins.Resources.PluginIcons.broadcasting_png.ToIcon();
            }
        }

        public void SaveSettings() {
            settingsControl.End();
        }

        public void End(PluginManager pluginManager) {        
        }

        public Control GetWPFSettingsControl(PluginManager pluginManager) {
            // Each call builds a fresh control and replaces the stored one, so SaveSettings acts
            // on the most recently created control.
            settingsControl = new UDPRelaySettings();
            return settingsControl;
        }

        public void Init(PluginManager pluginManager) {
            
        }
    }
}
