/*
 * Connects an RGB matrix driver to a switch panel's button LEDs. Init creates both objects and
 * makes the driver's enabled check report the panel's connection state. On each connect it seeds
 * the driver's default result from the panel's current colors, scaled by brightness. Each
 * LedsUpdated event pushes target 0's result to the panel's 20 LEDs in one transaction. End saves
 * the driver settings and disposes the manager, so it needs Init to have run first.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

using GameReaderCommon;
using ProSwitchPanelSDK;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver;
using SimHub.Plugins.Styles;
using TaltaZa.Extensions;
using Color = System.Drawing.Color;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver
{
    public class RGBPSPDriverTestPlugin
    {
        // Display in SimHub lists
        public string IconName => "Usb";

        // For the settings menu in SimHub
        public ImageSource PictureIcon => SimHub.Plugins.Resources.PluginIcons.wind.ToIcon();

        private RGBMatrixDriver ledsDriver;

        public PluginManager PluginManager { get; set; }
        public int Priority => 4;

        public ProSwitchPanelManager PSPManager { get; private set; }


        public void DataUpdate(PluginManager pluginManager, ref GameData data) { }

        public void End(PluginManager pluginManager)
        {
            this.ledsDriver.SaveSettings();
            this.PSPManager.Dispose();
        }

        /// <summary>
        /// Returns the settings control
        /// </summary>
        public Control GetWPFSettingsControl(PluginManager pluginManager) => this.ledsDriver.SettingsControl;
        
        /// <summary>
        /// Called once after plugins startup
        /// </summary>
        public void Init(PluginManager pluginManager)
        {
            this.ledsDriver = new RGBMatrixDriver("PluginsData\\Common\\PSPRGBLedsSettings.json", DeviceKind.PSP);

            this.PSPManager = new ProSwitchPanelManager().WithButtonPressedAnimation();

            // The driver gets its enabled state from this callback, which reads the panel's live
            // connection flag each time.
            this.ledsDriver.SetEnabledCallback(() => this.PSPManager.IsConnected);

            // The default is rebuilt on every connect from the panel's own 4 by 5 grid, with i
            // passed as the first coordinate.
            this.PSPManager.DeviceConnected += (s, e) =>
            {
                var defaultResult = MatrixResultFactory.CreateResult().WithTarget(0, (res) =>
                {
                    for (int i = 0; i < 4; i++)
                        for (int j = 0; j < 5; j++)
                            res.SetPixel(i, j, this.GetColor(this.PSPManager, i, j));
                });
                this.ledsDriver.DefaultMatrixResult = defaultResult;
            };

            this.PSPManager.Start();

            this.ledsDriver.LedsUpdated += this.LedsDriver_LedsUpdated;
        }

        private void LedsDriver_LedsUpdated(object sender, object e)
        {
            // Take(64) caps the list, but the loop below reads at most the first 20 entries.
            var colors = this.ledsDriver.GetResult(0, Settings.Rotation.Normal).Take(64).ToList();

            this.PSPManager.WithLedTransaction(() =>
            {
                if (colors.Count == 0)
                {
                    this.PSPManager.ApplyFirmwareSettingsColors();
                }

                for (int y = 0; y < 5; y++)
                    for (int x = 0; x < 4; x++)
                    {
                        // Row-major index, four per row: y=2, x=3 gives 11. An index past the end
                        // of colors is written as black.
                        int index = y * 4 + x;
                        this.PSPManager.SetColor(y * 4 + x, index < colors.Count ? colors[index] : Color.FromArgb(0, 0, 0), 20u);
                    }
            });
        }

        private Color GetColor(ProSwitchPanelManager manager, int x, int y)
        {
            var c = manager.GetColor(x, y);
            // Each channel is multiplied by the factor Offset derives from the button's brightness
            // over the 0–20 range. FromArgb with three arguments gives alpha 255.
            var brightness = MathExtensions.Offset(0d, 20d, manager.GetBrightness(x, y), true);
            return Color.FromArgb((int)(c.R * brightness), (int)(c.G * brightness), (int)(c.B * brightness));
        }
    }
}
