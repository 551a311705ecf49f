/*
 * On each apply, sends the first two channel values through a helper object and then copies the
 * helper's connection status into the channel settings. The helper is disposed in Close.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    /// <summary>
    /// Output sending values to Jalnerio vibration devices.
    /// </summary>
    public class JalnerioVibrationOutput : VibrationOutput
    {
        /// <summary>
        /// One helper is created per output instance and lives until Close.
        /// </summary>
        private JalnerioOutput JalnerioOutput = new JalnerioOutput();
        public JalnerioVibrationOutput(VibrationChannelSettings output) : base(output)
        {
        }

        protected override void Apply(double[] values)
        {
            // At least two values are required; values[0] and values[1] are passed in that order.
            JalnerioOutput.SendToJalnerio(values[0], values[1]);
            (output as JalnerioChannelSettings).Connected = JalnerioOutput.ConnectionStatus;

        }
        protected override void Close()
        {
            JalnerioOutput.Dispose();
        }
    }
}
