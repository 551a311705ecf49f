/*
 * Drives the RGB LEDs of a 4-by-5 switch panel through a shared matrix driver. Init creates the
 * driver and panel manager, then starts the manager. Each time the panel connects, the panel's own
 * colors, scaled by brightness, become the driver's default matrix. Each time the driver reports
 * new LEDs, the result is written to the panel's 20 LEDs inside a single LED transaction. End
 * saves the driver settings and disposes the manager. Init must run before End or
 * GetWPFSettingsControl, since ledsDriver stays null until then.
 */
using System.Linq;
using ProSwitchPanelSDK;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver
{
    [CertifiedPlugin]
    [NoAutoEnablePlugin]
    [PluginAuthor("Example Vendor")]
    [PluginDescription("Supports Precision Sim Engeneering Pro Switch Panel.")]
    [PluginName("PSE Pro Switch Panel")]
    public class RGBPSPDriverPlugin : IPlugin, IDataPlugin, IWPFSettingsV2
    {
        private RGBMatrixDriver ledsDriver;
        public string LeftMenuTitle => null;
        public string IconName => "Usb";
        public System.Windows.Media.ImageSource PictureIcon => Resources.PluginIcons.PSPIcon.ToIcon();
        public PluginManager PluginManager { get; set; }
        public int Priority => 99;
        public ProSwitchPanelSDK.ProSwitchPanelManager PSPManager { get; private set; }

        public void DataUpdate(PluginManager pluginManager, ref GameReaderCommon.GameData data)
        {
        }

        public void End(PluginManager pluginManager)
        {
            ledsDriver.SaveSettings();
            PSPManager.Dispose();
        }

        public System.Windows.Controls.Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            return ledsDriver.SettingsControl;
        }

        public void Init(PluginManager pluginManager)
        {
            ledsDriver = new RGBMatrixDriver("PluginsData\\Common\\PSPRGBLedsSettings.json", DeviceKind.PSP, false);
            PSPManager = new ProSwitchPanelSDK.ProSwitchPanelManager().WithButtonPressedAnimation();
            // The driver counts as enabled only while the panel reports a connection.
            ledsDriver.SetEnabledCallback(() => PSPManager.IsConnected);
            PSPManager.DeviceConnected += (s, e) =>
            {
                // The default is rebuilt on every connection, so it follows the colors currently
                // stored on the panel.
                MultiMatrixResult defaultResult = MatrixResultFactory.CreateResult().WithTarget(0, res =>
                {
                    for (int x = 0; x < 4; x++)
                    {
                        for (int y = 0; y < 5; y++)
                        {
                            res.SetPixel(x, y, GetColor(PSPManager, x, y));
                        }
                    }
                });
                ledsDriver.DefaultMatrixResult = defaultResult;
            };
            PSPManager.Start();

            ledsDriver.LedsUpdated += LedsDriver_LedsUpdated;
        }

        private void LedsDriver_LedsUpdated(object sender, object e)
        {
            // The panel has only 20 LEDs, so the loop below reads at most the first 20 of these
            // colors.
            var colors = ledsDriver.GetResult(0, Settings.Rotation.Normal).Take(64).ToList();
            PSPManager.WithLedTransaction(() =>
            {
                // With no colors, the firmware colors are applied first, and the loop below still
                // runs on every LED.
                if (colors.Count == 0)
                {
                    PSPManager.ApplyFirmwareSettingsColors();
                }

                for (int y = 0; y < 5; y++)
                {
                    for (int x = 0; x < 4; x++)
                    {
                        // Row-major order: for example, x=3, y=2 gives index 11; any index past
                        // the end of the list is set to black.
                        var ledIndex = y * 4 + x;
                        PSPManager.SetColor(y * 4 + x, ledIndex < colors.Count ? colors[ledIndex] : System.Drawing.Color.FromArgb(0, 0, 0), 20);
                    }
                }
            });
        }

        private System.Drawing.Color GetColor(ProSwitchPanelSDK.ProSwitchPanelManager manager, int x, int y)
        {
            var color = manager.GetColor(x, y);
            var per = TaltaZa.Extensions.MathExtensions.Offset(0, 20, manager.GetBrightness(x, y), true);
            // Each channel is multiplied by per; for example, if per is 0.5, a red of 200 becomes
            // 100.
            return System.Drawing.Color.FromArgb((int)(color.R * per), (int)(color.G * per), (int)(color.B * per));
        }
    }
}
