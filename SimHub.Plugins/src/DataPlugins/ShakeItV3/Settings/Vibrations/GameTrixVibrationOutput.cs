/*
 * Passes every channel value unchanged to a GameTrixOutput as one list per Apply call, then
 * mirrors the connection state into the PadChannelSettings; Close disposes the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    public class GameTrixVibrationOutput : VibrationOutput
    {
        protected override void Close()
        {
            GameTrix.Dispose();
        }

        private Dictionary<int, Queue<KeyValuePair<DateTime, double>>> OutputQueue = new Dictionary<int, Queue<KeyValuePair<DateTime, double>>>();

        private GameTrixOutput GameTrix = new GameTrixOutput();

        public GameTrixVibrationOutput(VibrationChannelSettings output) : base(output)
        {
        }

        #region Override
        protected override void Apply(double[] values)
        {
            // The whole array is sent: 12 values from a normal update, or 20 zeros from Dispose.
            GameTrix.SendEffects(values.ToList());
            (output as PadChannelSettings).Connected = IsOpen;
        }
        #endregion

        #region Status
        public bool IsOpen => GameTrix.IsOpen;
        #endregion


    }
}
