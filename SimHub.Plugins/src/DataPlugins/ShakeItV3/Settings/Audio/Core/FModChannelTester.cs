using System;
using System.Linq;
using FMOD;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core
{
    /// <summary>
    /// Plays a test tone on the channels of an output whose TestChannel flag is on (the screens'
    /// "test" buttons set it for half a second), at the channel's gain.
    /// </summary>
    public class FModChannelTester : IDisposable
    {
        private const float TestFrequency = 50;
        private readonly EffectToChannelsMap map;
        private FModOutput fModOutput;
        private FMOD.System system;
        private DSP oscillator;
        private Channel channel;
        private bool playing;

        public IOutput Owner { get; }

        public FModChannelTester(IOutput owner, EffectToChannelsMap map)
        {
            Owner = owner;
            this.map = map;
            map.MapChanged += Map_MapChanged;
        }

        /// <summary>
        /// A test asked for while the owner had no output starts here.
        /// </summary>
        public void InitOutput(FModOutput fModOutput, FMOD.System system)
        {
            this.fModOutput = fModOutput;
            this.system = system;
            Map_MapChanged(this, EventArgs.Empty);
        }

        private void Map_MapChanged(object sender, EventArgs e)
        {
            if (fModOutput == null)
            {
                // A released output is woken so that the owner gives the tester an output again.
                if (map.Maps.Any(m => m.Value.TestChannel))
                    Owner.Restore();
                return;
            }
            try
            {
                var matrix = new float[8];
                foreach (var m in map.Maps.Where(m => m.Key <= 8 && m.Value.TestChannel))
                    matrix[m.Key - 1] = (float)(m.Value.Gain / 100d);
                if (matrix.Any(v => v > 0))
                {
                    if (!playing)
                    {
                        Check(system.createDSPByType(DSP_TYPE.OSCILLATOR, out oscillator));
                        Check(oscillator.setParameterFloat((int)DSP_OSCILLATOR.RATE, TestFrequency));
                        Check(system.playDSP(oscillator, fModOutput.GetMasterChannelGroup(), false, out channel));
                        playing = true;
                    }
                    Check(channel.setMixMatrix(matrix, 8, 1, 0));
                }
                else
                {
                    Stop();
                }
            }
            catch (Exception ex)
            {
                Logging.Current.Error("Unable to play the channel test tone : " + ex.Message);
                Stop();
            }
        }

        private void Stop()
        {
            if (!playing)
                return;
            playing = false;
            channel.stop();
            oscillator.release();
        }

        private static void Check(RESULT res)
        {
            if (res != RESULT.OK)
                throw new Exception(res.ToString());
        }

        /// <summary>
        /// Lets go of the output (before it is disposed); InitOutput gives it a new one.
        /// </summary>
        public void Release()
        {
            Stop();
            fModOutput = null;
            system = default;
        }

        public void Dispose()
        {
            map.MapChanged -= Map_MapChanged;
            Stop();
        }
    }
}
