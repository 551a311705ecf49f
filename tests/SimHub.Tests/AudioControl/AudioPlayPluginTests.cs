using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using SimHub.Plugins;
using SimHub.Plugins.AudioControl;
using Xunit;

namespace SimHub.Tests.AudioControl
{
    /// <summary>
    /// The output device (the only part that needs Windows audio): keeps the volume it is given.
    /// </summary>
    internal class DeviceStandIn : IWavePlayer
    {
        /// <summary>
        /// Starts at 1 so a test can see whether playback changed it.
        /// </summary>
        public float Volume { get; set; } = 1;
        public PlaybackState PlaybackState { get; private set; }
        public event EventHandler<StoppedEventArgs> PlaybackStopped;
        /// <summary>
        /// The provider is ignored; the tests read the shared mixer directly.
        /// </summary>
        public void Init(IWaveProvider waveProvider) { }
        public void Play() { PlaybackState = PlaybackState.Playing; }
        public void Pause() { PlaybackState = PlaybackState.Paused; }
        public void Stop() { PlaybackState = PlaybackState.Stopped; }
        public void Dispose() { }
    }

    public class AudioPlayPluginTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "AudioPlayPluginTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;
        private readonly AudioPlayPlugin plugin;
        private readonly DeviceStandIn device = new DeviceStandIn();
        /// <summary>
        /// ReadFully makes Read always return the requested count, padding with silence, which
        /// ReadMix relies on.
        /// </summary>
        private readonly MixingSampleProvider mixer = new MixingSampleProvider(WaveFormat.CreateIeeeFloatWaveFormat(44100, 2)) { ReadFully = true };
        private readonly string soundFile;

        public AudioPlayPluginTests()
        {
            Directory.CreateDirectory(root);
            manager = new PluginManager(root);
            manager.EnablePlugin(typeof(AudioPlayPlugin));
            plugin = (AudioPlayPlugin)manager.GetPlugin<IAudioPlayPlugin>();

            // The playback engine as AllocateDevice builds it, with the device replaced by the stand-in.
            var engine = FormatterServices.GetUninitializedObject(typeof(AudioPlaybackEngine));
            Set(engine, "outputDevice", device);
            Set(engine, "mixer", mixer);
            Set(plugin, "AudioPlaybackEngineInstance", engine);

            // One second of 44100 Hz stereo float: left ramps, right is its negative.
            soundFile = Path.Combine(root, "beep.wav");
            using (var writer = new WaveFileWriter(soundFile, WaveFormat.CreateIeeeFloatWaveFormat(44100, 2)))
            {
                for (int i = 0; i < 44100; i++)
                {
                    writer.WriteSample((i % 100) / 200f);
                    writer.WriteSample(-(i % 100) / 200f);
                }
            }
        }

        private static void Set(object target, string field, object value)
        {
            // Private fields are set by name; renaming them in the plugin breaks these tests.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private float[] ReadMix(int count)
        {
            var buffer = new float[count];
            Assert.Equal(count, mixer.Read(buffer, 0, count));
            return buffer;
        }

        [Fact]
        public void PlayedSoundIsDecodedIntoTheMix()
        {
            plugin.Play(soundFile);
            var mix = ReadMix(400);
            Assert.Equal(0f, mix[0]);
            Assert.Equal(0.05f, mix[20], 5);   // frame 10, left
            Assert.Equal(-0.05f, mix[21], 5);  // frame 10, right
            Assert.Equal(0.495f, mix[198], 5); // frame 99, left
        }

        [Fact]
        public void SoundsPlayedApartAreMixedOverEachOther()
        {
            plugin.Play(soundFile);
            // Nothing reads the mixer during the sleep, so both sounds start at frame 0 and frame
            // 10 sums to 0.05 + 0.05 = 0.1.
            Thread.Sleep(80);
            plugin.Play(soundFile);
            var mix = ReadMix(40);
            Assert.Equal(0.1f, mix[20], 5);
            Assert.Equal(2, mixer.MixerInputs.Count());
        }

        [Fact]
        public void RepeatWithin50MsIsSkipped()
        {
            plugin.Play(soundFile);
            plugin.Play(soundFile);
            var mix = ReadMix(40);
            // The second Play came within 50 ms and was dropped, so frame 10 holds one sound's
            // 0.05.
            Assert.Equal(0.05f, mix[20], 5);
        }

        [Fact]
        public void VolumeActionsStepBy5WithinRangeAndReachTheDevice()
        {
            Configuration.SetSoundVolume(100);
            // Volume is capped at 100, so incrementing at 100 leaves it there.
            manager.TriggerAction("AudioControlPlugin.IncrementSoundsVolume");
            Assert.Equal(100, manager.GetPropertyValue("AudioControlPlugin.SoundsVolume"));
            manager.TriggerAction("AudioControlPlugin.DecrementSoundsVolume");
            manager.TriggerAction("AudioControlPlugin.DecrementSoundsVolume");
            Assert.Equal(90, manager.GetPropertyValue("AudioControlPlugin.SoundsVolume"));

            plugin.Play(soundFile);
            // 90 percent reaches the device as 0.9.
            Assert.Equal(0.9f, device.Volume, 5);

            Configuration.SetSoundVolume(3);
            // Decrementing from 3 stops at 0 instead of going to -2.
            manager.TriggerAction("AudioControlPlugin.DecrementSoundsVolume");
            Assert.Equal(0, Configuration.GetSoundVolume());
        }
    }
}
