/*
 * Sends vibration to a GameTrix output as a six-slot effect list. Channel 0 goes in the first
 * slot, channel 1 in the last, and the four middle slots stay at zero. The connection state is
 * then mirrored into the PadChannelSettings.
 */
using System.Linq;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    public class GameTrixJetPadVibrationOutput : VibrationOutput
    {
        protected override void Close()
        {
            GameTrix.Dispose();
        }

        private GameTrixOutput GameTrix = new GameTrixOutput();

        public GameTrixJetPadVibrationOutput(VibrationChannelSettings output) : base(output)
        {
        }

        #region Override
        protected override void Apply(double[] values)
        {            
            double[] effects = new double[] { values[0], 0, 0, 0, 0, values[1] };
            GameTrix.SendEffects(effects.ToList());            
            (output as PadChannelSettings).Connected = IsOpen;
        }
        #endregion

        #region Status
        public bool IsOpen => GameTrix.IsOpen;
        #endregion

    }
}
