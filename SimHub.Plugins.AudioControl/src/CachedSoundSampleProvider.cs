/*
 * Plays a CachedSound by copying from its array. The read position is kept in the provider rather
 * than in the sound, so several providers can play one cached sound at once.
 */
using System;
using System.Linq;
using NAudio.Wave;

namespace SimHub.Plugins.AudioControl
{
    class CachedSoundSampleProvider : ISampleProvider
    {
        private readonly CachedSound cachedSound;
        private long position;

        public CachedSoundSampleProvider(CachedSound cachedSound)
        {
            this.cachedSound = cachedSound;
        }

        public int Read(float[] buffer, int offset, int count)
        {
            // With 1000 samples, position 900 and count 256, this copies and returns 100. The next
            // read returns 0, which signals the end.
            var availableSamples = cachedSound.AudioData.Length - position;
            var samplesToCopy = Math.Min(availableSamples, count);
            Array.Copy(cachedSound.AudioData, position, buffer, offset, samplesToCopy);
            position += samplesToCopy;
            return (int)samplesToCopy;
        }

        public WaveFormat WaveFormat { get { return cachedSound.WaveFormat; } }
    }
}
