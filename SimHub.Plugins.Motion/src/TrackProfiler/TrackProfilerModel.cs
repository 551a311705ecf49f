/*
 * Keeps the list of recorded track profiles for the current game code. The scan reads
 * PluginsData\MotionTrackProfiles\<game code>, where each track folder holds profile subfolders.
 * Each subfolder has a metadata.shmtpmeta JSON file and its *.shmtp records, and every readable
 * metadata file becomes a TrackProfileMetadata carrying its folder and record count. The finished
 * list replaces Tracks as a new collection through the application dispatcher. The scan runs
 * synchronously when GameCode changes, or on a thread-pool task through the internal Refresh
 * overload.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TaltaZa;

namespace SimHub.Plugins.Motion.TrackProfiler
{
    public class TrackProfilerModel : INotifyPropertyChanged
    {
        private string gameCode;

        public event PropertyChangedEventHandler PropertyChanged;

        public string GameCode
        {
            get => gameCode;
            set
            {
                // Ordinal comparison, so "abc" and "ABC" count as different codes and each change
                // triggers a rescan.
                if (string.Equals(gameCode, value, StringComparison.Ordinal))
                {
                    return;
                }
                gameCode = value;
                OnGameCodeChanged();
                OnPropertyChanged(nameof(GameCode));
            }
        }

        private GameFamily gameFamily;
        public GameFamily GameFamily
        {
            get => gameFamily;
            set
            {
                if (gameFamily == value)
                {
                    return;
                }
                gameFamily = value;
                // ShowTrackProfiler is computed from GameFamily, so its change is raised here;
                // otherwise bindings on it would not update.
                OnPropertyChanged(nameof(ShowTrackProfiler));
                OnPropertyChanged(nameof(GameFamily));
            }
        }

        public bool ShowTrackProfiler => GameFamily == GameFamily.Racing;

        private ObservableCollection<TrackProfileMetadata> tracks;
        public ObservableCollection<TrackProfileMetadata> Tracks
        {
            get => tracks;
            private set
            {
                // Each scan builds a new collection, so this reference check lets every completed
                // scan notify.
                if (Equals(tracks, value))
                {
                    return;
                }
                tracks = value;
                OnPropertyChanged(nameof(Tracks));
            }
        }

        /// <summary>
        /// Starts the full scan on a thread-pool task and returns without waiting for it.
        /// </summary>
        internal void Refresh(string trackId, double trackLength)
        {
#pragma warning disable 4014
            Task.Run(new Action(() => { Refresh(); }));
#pragma warning restore 4014
        }

        /// <summary>
        /// Runs on the thread that set GameCode, so changing the game scans the disk synchronously
        /// on that thread.
        /// </summary>
        private void OnGameCodeChanged()
        {
            Refresh();
        }

        private void Refresh()
        {
            var profiles = new List<TrackProfileMetadata>();
            // Creating the folder first means GetDirectories finds an empty folder for a new game
            // code instead of throwing. The path is relative to the working directory, and
            // GameCode must not be null here, because Path.Combine throws on null.
            Directory.CreateDirectory(Path.Combine("PluginsData\\MotionTrackProfiles", GameCode));
            var trackFolders = Directory.GetDirectories(Path.Combine("PluginsData\\MotionTrackProfiles", GameCode));
            foreach (var trackFolder in trackFolders)
            {
                var metadatas = Directory.GetDirectories(trackFolder);
                foreach (var metaFileName in metadatas)
                {
                    var fileName = Path.Combine(metaFileName, "metadata.shmtpmeta");
                    // Profile folders without a metadata file are left out.
                    if (!File.Exists(fileName))
                    {
                        continue;
                    }

                    // If reading the metadata or counting its records throws, only that profile is
                    // dropped and the scan continues.
                    try
                    {
                        var profileMeta = fileName.FromJsonFile<TrackProfileMetadata>();
                        profileMeta.Folder = metaFileName;
                        // Counts the *.shmtp files in the profile folder; the settings view treats
                        // a count of 0 as having nothing to show.
                        profileMeta.RecordCount = FileOP.GetFilesWithExtension(metaFileName, "*.shmtp").Count();
                        profiles.Add(profileMeta);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Tracks is assigned on the UI thread because the scan may run on a worker. The list
            // is handed over whole after the loops finish.
            Application.Current.Dispatcher.InvokeAsync(new Action(() => { Tracks = new ObservableCollection<TrackProfileMetadata>(profiles); }));

        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
