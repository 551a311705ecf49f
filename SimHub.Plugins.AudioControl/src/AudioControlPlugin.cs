/*
 * Captures whatever the default playback device is rendering through WASAPI loopback and turns it
 * into SimHub properties: a peak level and eleven frequency-band levels. Init attaches the
 * properties and starts capture on a background task. OnDataAvailable feeds samples into a
 * SampleAggregator, which raises FftCalculated every 512 samples, and that handler writes the band
 * and peak values. DataUpdate runs per game frame, re-reads the default device at most every five
 * seconds and, when its ID changes, restarts capture by calling End then Init. The aggregator,
 * capture object and properties are shared between DataUpdate and the capture callbacks.
 */
using GameReaderCommon;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Linq;
using SimHub.Plugins;
using SimHub.Plugins.Styles;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using NAudio.CoreAudioApi;
using SimHub;
using NAudio.Dsp;
using System.Windows.Controls;
using TaltaZa.Extensions;
using TaltaZa;
using NAudio.Wave.SampleProviders;

namespace SimHub.Plugins.AudioControl
{
    [PluginDescription("Gives access to various audio data such as FFT for bargraphs and the ability to play MP3")]
    [PluginAuthor("SimHub")]
    [PluginName("Audio Control")]
    [CertifiedPlugin]
    [NoAutoEnablePlugin]
    public class AudioControlPlugin : IPlugin, IDataPlugin
    {
        /// <summary>
        /// Gets the current default Audio device.
        /// </summary>
        /// <value>
        /// The device.
        /// </value>
        public MMDevice Device { get; private set; }

        public PluginManager PluginManager { get; set; }

        /// <summary>
        /// Called one time per game data update, contains all normalized game data,
        /// raw data are intentionnally "untouched" for other plugins.
        /// </summary>
        /// <param name="pluginManager"></param>
        /// <param name="data">Current game data, including current and previous data frame.</param>
        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            // Any failure, for example no render endpoint being available, lands in the catch. The
            // catch clears Device and lastid, so the next call queries the device again and skips
            // the restart comparison.
            try
            {
                // try to get the current default audio device every 5 seconds to make sure
                // if the default audio device changed, we're always listening to the right one
                if (lastcheck + 5000 < Environment.TickCount || Device == null)
                {
                    Device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
                    lastcheck = Environment.TickCount;
                }

                // lastid is null on the first pass and after a failure, so capture is restarted
                // only when a previously seen device is replaced by another, not on startup.
                if ((!string.IsNullOrEmpty(lastid)) && (lastid != Device.ID))
                {
                    // End must run before Init so the old capture is stopped and disposed before a
                    // new one is created for the new default device. Init also creates fresh
                    // property objects and re-attaches them under the same names.
                    End(this.PluginManager);
                    Init(this.PluginManager);
                }

                lastid = Device.ID;
            }
            catch
            {
                Device = null;
                lastid = null;
            }
        }

        /// <summary>
        /// Called once when the plugin list gets removed from the memory,
        /// please return every resources to the OS.
        /// </summary>
        /// <param name="pluginManager"></param>
        public void End(PluginManager pluginManager)
        {
            // Exceptions are ignored, which also covers waveIn still being null when Init's
            // background task has not created it or has failed.
            try
            {
                waveIn.StopRecording();
                waveIn.Dispose();
            }
            catch
            {
            }
        }
        /// <summary>
        /// FftCalculated writes values[0] through values[10], one for each start bin 0, 25, ...,
        /// 250, so the array needs at least 11 entries.
        /// </summary>
        public AttachedProperty<double>[] values = new AttachedProperty<double>[11];
        /// <summary>
        /// AudioPeak, AudioPeakLeft and AudioPeakRight all receive the same peak from each FFT
        /// block.
        /// </summary>
        private AttachedProperty<double> AudioPeak = new AttachedProperty<double>();
        private AttachedProperty<double> AudioPeakLeft = new AttachedProperty<double>();
        private AttachedProperty<double> AudioPeakRight = new AttachedProperty<double>();

        /// <summary>
        /// Called once after plugins startup
        /// Plugins are rebuilt at game change
        /// </summary>
        /// <param name="pluginManager"></param>
        public void Init(PluginManager pluginManager)
        {

            for (int i = 0; i < values.Length; i++)
            {
                values[i] = new AttachedProperty<double>();
                // Property names are 1-based: values[0] is exposed as AudioFFT_Range_1 and
                // values[10] as AudioFFT_Range_11.
                pluginManager.AttachProperty<double>("AudioFFT_Range_" + (i + 1), GetType(), values[i]);
            }

            pluginManager.AttachProperty<double>("AudioPeak", typeof(AudioControlPlugin), AudioPeak);
            pluginManager.AttachProperty<double>("AudioPeakLeft", typeof(AudioControlPlugin), AudioPeakLeft, "", true);
            pluginManager.AttachProperty<double>("AudioPeakRight", typeof(AudioControlPlugin), AudioPeakRight, "", true);

            // Capture setup runs on a task so Init returns at once. Exceptions here are swallowed
            // and leave no capture running, and DataUpdate only retries through End and Init when
            // the default device ID changes.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // A new aggregator replaces the one from the field initializer, so each
                    // restart begins with an empty FFT buffer and a zero peak.
                    sampleAggregator = new SampleAggregator(fftLength);
                    sampleAggregator.FftCalculated += new EventHandler<FftEventArgs>(FftCalculated);
                    sampleAggregator.PerformFFT = true;

                    // The handler is attached before StartRecording so the first captured buffer
                    // reaches OnDataAvailable.
                    waveIn = new WasapiLoopbackCapture();
                    waveIn.DataAvailable += new EventHandler<WaveInEventArgs>(OnDataAvailable);

                    waveIn.StartRecording();
                }
                catch
                {
                }
            });
        }

        private IWaveIn waveIn;
        /// <summary>
        /// Number of adjacent FFT bins averaged into one band value; 11 bands times 25 covers bins
        /// 0 to 274.
        /// </summary>
        private int binsPerPoint = 25;
        private MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
        private SampleAggregator sampleAggregator = new SampleAggregator(fftLength);
        /// <summary>
        /// Static, so it is already 512 when the instance field initializer above builds its
        /// aggregator. That gives the aggregator m = 9 and a 512-entry result whose first 256 bins
        /// FftCalculated steps through.
        /// </summary>
        private static int fftLength = 512; // NAudio fft wants powers of two!

        /// <summary>
        /// Gets the volume object.
        /// </summary>
        /// <param name="pid">The pid.</param>
        /// <returns></returns>
        private static SimpleAudioVolume GetVolumeObject(int pid)
        {
            // getting the default sound playback device
            var enumerator = new MMDeviceEnumerator();
            // Uses the current default render endpoint, not the Device field. Returns the
            // SimpleAudioVolume of the first session whose process ID equals pid, or null when no
            // session matches.
            var device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);

            // here we go...
            var sessionManager = device.AudioSessionManager;

            SimpleAudioVolume volumeControl = null;
            for (var i = 0; i < sessionManager.Sessions.Count; i++)
            {
                var session = sessionManager.Sessions[i];
                var processId = session.GetProcessID;

                if (processId == pid)
                {
                    volumeControl = session.SimpleAudioVolume;
                    break;
                }
            }

            return volumeControl;
        }

        private double CalculateXPos(int bin)
        {
            if (bin == 0)
                return 0;
            return bin;
        }

        /// <summary>
        /// Runs on whichever thread calls SampleAggregator.Add, here the capture callback. Each
        /// band is the root mean square of (1 - p) over its 25 bins, where p is GetYPosLog's
        /// fraction. Bins all at -90 dB or below give 0, and bins all at 0 dB give 1.
        /// </summary>
        private void FftCalculated(object sender, FftEventArgs e)
        {
            AudioPeak.Value = e.Peak;
            AudioPeakLeft.Value = e.Peak;
            AudioPeakRight.Value = e.Peak;

            var fft = new List<double>();
            Complex[] result = e.Result;
            // j walks the start bins 0, 25, ..., 250, which is 11 passes while j < 256, and i
            // counts passes from 1, so values[i - 1] receives pass n as band n. The inner loop
            // reads result[j] to result[j + 24], reaching index 274 of the 512-entry array.
            for (int i = 0, j = 0; j < result.Length / 2; j+= binsPerPoint)
            {
                i++;
                double sum = 0;
                for (int k = 0; k < binsPerPoint; k++)
                {
                    sum += Math.Pow(1 - GetYPosLog(result[j + k]), 2);
                }

                values[i - 1].Value = Math.Sqrt(sum / binsPerPoint);
            }
        }

        /// <summary>
        /// Converts a bin magnitude to a fraction of the -90 dB floor: 10 * log10 of the magnitude,
        /// clamped at -90, divided by -90. Magnitude 0.001 gives -30 dB and returns 0.333.
        /// Magnitude 0 gives negative infinity, clamped to -90, and returns 1. Magnitudes above 1
        /// return a negative value.
        /// </summary>
        double GetYPosLog(Complex c)
        {
            double intensityDB = 10 * Math.Log10(Math.Sqrt(c.X * c.X + c.Y * c.Y));
            double minDB = -90;
            if (intensityDB < minDB) intensityDB = minDB;
            double percent = intensityDB / minDB;
            return percent;
        }

        /// <summary>
        /// Takes one sample per four audio frames, the first channel of each frame, read as a
        /// 32-bit float. The aggregator therefore sees a reduced-rate single-channel stream.
        /// </summary>
        private void OnDataAvailable(object sender, WaveInEventArgs e)
        {
            byte[] buffer = e.Buffer;
            int bytesRecorded = e.BytesRecorded;
            int bufferIncrement = waveIn.WaveFormat.BlockAlign;

            // i advances one frame, since BlockAlign bytes cover all channels, and j counts
            // frames. j restarts at 0 for each buffer, so the every-fourth pattern restarts with
            // every DataAvailable call. For stereo float, BlockAlign is 8, so bytes 0, 32, 64, ...
            // are read.
            for (int i = 0, j = 0; i < bytesRecorded; i += bufferIncrement)
            {
                if (j % 4 == 0)
                {
                    float sample32 = BitConverter.ToSingle(buffer, i);
                    sampleAggregator.Add(sample32);
                }
                j++;
            }
        }

        /// <summary>
        /// Environment.TickCount value, in milliseconds, of the last default-device lookup.
        /// </summary>
        private long lastcheck;
        /// <summary>
        /// Device ID seen on the previous DataUpdate; null until the first successful lookup and
        /// after any failure.
        /// </summary>
        private string lastid;
    }
}
