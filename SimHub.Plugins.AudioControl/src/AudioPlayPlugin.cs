using GameReaderCommon;
using System;
using System.Collections.Concurrent;
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using System.IO;
using TaltaZa.Extensions;
using SimHub.Plugins;
using TaltaZa;
using NAudio.Wave;

namespace SimHub.Plugins.AudioControl
{
    [PluginDescription("Gives access to various audio data such as FFT for bargraphs and the ability to play MP3")]
    [PluginAuthor("SimHub")]
    [PluginName("Audio Control")]
    [CertifiedPlugin]
    public class AudioPlayPlugin : IPlugin, ICorePlugin, IAudioPlayPlugin
    {
        public PluginManager PluginManager { get; set; }

        public void End(PluginManager pluginManager)
        {

        }

        /// <summary>
        /// Both dictionaries are keyed by the file name string exactly as passed to Play, so the
        /// same file reached through a different path string gets separate throttle and cache
        /// entries. Cached sounds stay in memory for the life of the plugin, and edits to the file
        /// on disk are not picked up.
        /// </summary>
        private ConcurrentDictionary<string, DateTime> LastPlays = new ConcurrentDictionary<string, DateTime>();
        private ConcurrentDictionary<string, CachedSound> Sounds = new ConcurrentDictionary<string, CachedSound>();

        AudioPlaybackEngine AudioPlaybackEngineInstance = null;

        /// <summary>
        /// Called once after plugins startup
        /// Plugins are rebuilt at game change
        /// </summary>
        /// <param name="pluginManager"></param>
        public void Init(PluginManager pluginManager)
        {
            if (!Directory.Exists("Sounds"))
            {
                Directory.CreateDirectory("Sounds");
            }

            pluginManager.AttachDelegate(
                "SoundsVolume",
                typeof(AudioControlPlugin),
                () => Configuration.GetSoundVolume());

            // Volume moves in steps of 5 and is clamped to 0..100, so 98 + 5 gives 100 and 3 - 5
            // gives 0.
            pluginManager.AddAction<AudioControlPlugin>(
                "IncrementSoundsVolume",
                (v, e) => Configuration.SetSoundVolume(MathExtensions.Clamp(Configuration.GetSoundVolume() + 5, 0, 100)));

            pluginManager.AddAction<AudioControlPlugin>(
                "DecrementSoundsVolume",
                (v, e) => Configuration.SetSoundVolume(MathExtensions.Clamp(Configuration.GetSoundVolume() - 5, 0, 100)));

            // Only files present when Init runs get actions; a file added later gets an action
            // only after Init runs again.
            var files = Directory.GetFiles("Sounds", "*.mp3");

            foreach (var file in files)
            {
                // Each loop pass gets its own file variable in C#, so each action plays its own
                // file.
                pluginManager.AddAction<AudioControlPlugin>(
                    "Play_" + Path.GetFileNameWithoutExtension(file),
                    (a, b) => { Play(file); });
            }
        }

        public void Play(string fileName)
        {
            // Double-checked locking: the outer test skips the lock once the engine exists, and
            // the inner test keeps two threads that both saw null from creating two engines.
            if (AudioPlaybackEngineInstance == null)
            {
                lock (typeof(AudioPlaybackEngine))
                {
                    if (AudioPlaybackEngineInstance == null)
                    {
                        AudioPlaybackEngineInstance = new AudioPlaybackEngine();
                    }
                }
            }

            DateTime lastDate = LastPlays.GetValueOrDefault(fileName, DateTime.MinValue);
            // The throttle is per file. With no previous entry, lastDate is DateTime.MinValue and
            // playback goes ahead. A second call 30 ms after the first is skipped, while one 60 ms
            // after plays.
            if ((DateTime.UtcNow - lastDate).TotalMilliseconds > 50)
            {
                LastPlays.AddOrUpdate(fileName, k => DateTime.UtcNow, (k, v) => DateTime.UtcNow);

                Logging.Current.DebugFormat("Playback of {0} started", fileName);
                try
                {
                    // The stored 0..100 volume becomes a 0..1 gain, so 75 gives 0.75. It is set on
                    // the shared output, so sounds still playing change too.
                    AudioPlaybackEngineInstance.Volume = (float)(Configuration.GetSoundVolume() / 100.0);
                    // If decoding throws, GetOrAdd stores nothing and the error is logged, so the
                    // next call tries to decode again.
                    AudioPlaybackEngineInstance.PlaySound(Sounds.GetOrAdd(fileName, k => CachedSound.CreateCachedSound(fileName)));
                }
                catch (Exception e)
                {
                    Logging.Current.Error("Error while playing Mp3 : " + e.ToString());
                }
            }
            else
            {
                Logging.Current.DebugFormat("Skipping playback of {0} (too close !)", fileName);
            }
        }
    }
}
