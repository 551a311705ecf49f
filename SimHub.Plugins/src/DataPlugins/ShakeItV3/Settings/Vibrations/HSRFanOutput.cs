/*
 * Drives a fan through HSROutput using only the first channel value. After each write it copies
 * the connection state, and whether any fan is present, into the HRSChannelSettings.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    public class HSRFanOutput : VibrationOutput
    {
        private HSROutput HSROutput = new HSROutput(false, null);

        public HSRFanOutput(VibrationChannelSettings output) : base(output)
        {
        }

        #region Override
        protected override void Apply(double[] values)
        {
            // isDisposing is true only for the all-zero write that Dispose makes before Close, so
            // that final send carries the flag.
            if (isDisposing)
            {
                HSROutput.SendToFan(values[0], true);
            }
            else
            {
                HSROutput.SendToFan(values[0], false);
            }
            (output as HRSChannelSettings).Connected = HSROutput.ConnectionStatus;
            (output as HRSChannelSettings).WindAllocated = HSROutput.FanCount > 0;     
        }
        #endregion

        #region Destroy
        protected override void Close()
        {
            HSROutput.Dispose();
        }
        #endregion

    }
}
