/*
 * Keeps one WaveOutEvent output running for its whole life, fed by a MixingSampleProvider in IEEE
 * float format at the given rate and channel count (44100 Hz stereo by default). Each sound is
 * added as a mixer input, with mono inputs widened to stereo first. Overlapping sounds are summed,
 * and the mixer drops an input once it runs out of samples.
 */
using System;
using NAudio.Dsp;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;


namespace SimHub.Plugins.AudioControl
{
    class AudioPlaybackEngine : IDisposable
    {
        private IWavePlayer outputDevice;
        private MixingSampleProvider mixer;

        public int SampleRate { get; }

        public int ChannelCount { get; }

        /// <summary>
        /// Write-only; the value goes straight to the output device.
        /// </summary>
        public float Volume { set => outputDevice.Volume = value; }

        public AudioPlaybackEngine(int sampleRate = 44100, int channelCount = 2)
        {
            SampleRate = sampleRate;
            ChannelCount = channelCount;
            AllocateDevice();
        }

        private void AllocateDevice()
        {
            if (outputDevice != null)
            {
                outputDevice.Dispose();
            }

            outputDevice = new WaveOutEvent();
            mixer = new MixingSampleProvider(WaveFormat.CreateIeeeFloatWaveFormat(SampleRate, ChannelCount));
            // ReadFully makes the mixer return silence instead of ending when it has no inputs.
            // The output therefore keeps playing, and later sounds can be added without restarting
            // it.
            mixer.ReadFully = true;
            outputDevice.Init(mixer);
            outputDevice.Play();
        }

        public void PlaySound(string fileName)
        {
            // Streams from disk instead of the cache; the wrapper disposes the reader when it
            // reaches the end.
            var input = new AudioFileReader(fileName);
            AddMixerInput(new AutoDisposeFileReader(input));
        }

        private ISampleProvider ConvertToRightChannelCount(ISampleProvider input)
        {
            if (input.WaveFormat.Channels == mixer.WaveFormat.Channels)
            {
                return input;
            }
            if (input.WaveFormat.Channels == 1 && mixer.WaveFormat.Channels == 2)
            {
                return new MonoToStereoSampleProvider(input);
            }
            // Any other mismatch throws, for example a 6-channel input or a stereo input into a
            // mono mixer.
            throw new NotImplementedException("Not yet implemented this channel count conversion");
        }

        public void PlaySound(CachedSound sound)
        {
            AddMixerInput(new CachedSoundSampleProvider(sound));
        }

        private void AddMixerInput(ISampleProvider input)
        {
            mixer.AddMixerInput(ConvertToRightChannelCount(input));
        }

        public void Dispose()
        {
            outputDevice.Dispose();
        }
    }
}
