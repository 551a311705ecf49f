/*
 * Converts vibration levels into the serial dash plugin's shared vibration array and then updates
 * the Arduino channel status. Plugin availability, the total motor count and the channels in use
 * are recomputed on every apply call.
 */
using System.Linq;
using SimHub.Plugins.OutputPlugins.Dash;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    /// <summary>
    /// Output sending values to Arduino vibration motors.
    /// </summary>
    public class ArduinoVibrationOutput : VibrationOutput
    {
        public ArduinoVibrationOutput(VibrationChannelSettings output) : base(output)
        {
        }

        protected override void Apply(double[] values)
        {
            var arduinoChannelSettings = output as ArduinoChannelSettings;
            // A missing plugin instance disables the writes below but still lets the status fields
            // refresh.
            arduinoChannelSettings.ArduinoPluginDisabled = SerialDashPlugin.Instance == null;
            if (!arduinoChannelSettings.ArduinoPluginDisabled)
            {
                var index = 0;
                foreach (var value in values)
                {
                    // Input values are on a 0 to 100 scale and are converted to 0 to 255 with
                    // truncation; for example, 50 gives 127.5, stored as 127.
                    SerialDashPlugin.Vibrations[index] = (int)(value * 255.0 / 100.0);
                    ++index;
                }
            }

            // Any null controller, device list or device counts as zero motors. Non-null Wind
            // slots are listed 1-based, so occupied indexes 0 and 2 give "1, 3".
            arduinoChannelSettings.ConnectedMotors = SerialDashPlugin.Instance?.DashController?.ConnectedDevices?.Sum(i => i?.MotorsCount ?? 0) ?? 0;
            (output as ArduinoChannelSettings).ChannelsAlreadyInUse =
                string.Join(", ",
                    SerialDashPlugin.Wind.FindAllIndexes(i => i != null).Select(i => i + 1));
        }
    }
}
