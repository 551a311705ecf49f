/*
 * Decodes a whole audio file into an in-memory float array plus its format, so it can be replayed
 * without disk access. Files that are not 44100 Hz stereo are first resampled through Media
 * Foundation into a temporary WAV file. That file is loaded by a recursive call and deleted
 * afterwards, with deletion errors ignored.
 */
using System.Collections.Generic;
using System.Linq;
using NAudio.Wave;
using System.IO;

namespace SimHub.Plugins.AudioControl
{
    class CachedSound
    {
        public float[] AudioData { get; private set; }
        public WaveFormat WaveFormat { get; private set; }

        public static CachedSound CreateCachedSound(string audioFileName)
        {
            CachedSound cachedSound = new CachedSound();


            using (var audioFileReader = new AudioFileReader(audioFileName))
            {
                if (audioFileReader.WaveFormat.Channels != 2 || audioFileReader.WaveFormat.SampleRate != 44100)
                {
                    // We need to transform the file

                    using (var resampler = new MediaFoundationResampler(audioFileReader, new WaveFormat(44100, 2)))
                    {
                        var tempOutputFile = TaltaZa.FileOP.GetTempFileName();
                        try
                        {
                            WaveFileWriter.CreateWaveFile(tempOutputFile, resampler);

                            // The temporary WAV is already 44100 Hz stereo, so the recursive call
                            // takes the direct path and recurses no further. It finishes reading
                            // before the finally block deletes the file.
                            return CreateCachedSound(tempOutputFile);

                        }
                        finally
                        {
                            if (File.Exists(tempOutputFile))
                            {
                                try
                                {
                                    File.Delete(tempOutputFile);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }

                cachedSound.WaveFormat = audioFileReader.WaveFormat;
                // Length is the byte count of the float output at four bytes per sample, so the
                // capacity matches the total sample count.
                var wholeFile = new List<float>((int)(audioFileReader.Length / 4));
                // Reads one second of samples at a time: 44100 * 2 = 88200 floats.
                var readBuffer = new float[audioFileReader.WaveFormat.SampleRate * audioFileReader.WaveFormat.Channels];
                int samplesRead;
                while ((samplesRead = audioFileReader.Read(readBuffer, 0, readBuffer.Length)) > 0)
                {
                    // Take(samplesRead) keeps only the filled part of the buffer on the last,
                    // shorter read.
                    wholeFile.AddRange(readBuffer.Take(samplesRead));
                }
                cachedSound.AudioData = wholeFile.ToArray();
            }
            return cachedSound;
        }
    }
}
