/*
 * On each apply, passes four channel values to a 3DRap USB output and copies its connection status
 * into the channel settings, which must be StandardVibrationChannelSettings. The USB output is
 * created when the object is constructed and disposed in Close.
 */
using SimHub.Plugins.DataPlugins.ShakeItWind.Outputs;


namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    /// <summary>
    /// Output sending values to 3DRap vibration devices.
    /// </summary>
    public class ThreeDRapVibrationOutput : VibrationOutput
    {
        private readonly int motorscount = 4;
        private ThreeDRapFeelingUpgradeUSBOutput Manager = new ThreeDRapFeelingUpgradeUSBOutput(null);

        protected override void Close()
        {
            Manager.Dispose();
        }
        public ThreeDRapVibrationOutput(VibrationChannelSettings output) : base(output)
        {
        }
        protected override void Apply(double[] values)
        {
            var effectToChannels = output.GlobalChannelsSettingsEx.MapsStore;
            var vibration = values[0];
            // At least four values are required; values[0] to values[3] go to the four motors in
            // order.
            Manager.SendMotors(values[0], values[1], values[2], values[3]);
            (output as StandardVibrationChannelSettings).Connected = IsOpen;
        }
        /// <summary>
        /// The USB output's status is read each time.
        /// </summary>
        public bool IsOpen => Manager.ConnectionStatus;
    }
}
