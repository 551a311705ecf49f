/*
 * Holds one track profile: altitude and X/Y arrays indexed by 2-metre slices of the lap, built for
 * a game, track and length. The constructor sizes the arrays, writes metadata, and marks the
 * profile locked when its folder already has a lock file or at least four saved profiles. Save
 * writes the profile as JSON on a background task, named by its creation time. A non-positive
 * length invalidates the profile, and Save then ignores it.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Linq;
using SimHub.Motion;
using TaltaZa;

namespace SimHub.Plugins.Motion.TrackProfiler {
    public partial class TrackProfile {
        /// <summary>
        /// Set only by the constructor, on a non-positive track length.
        /// </summary>
        private bool invalidated;

        public double CollectionMeters { get; private set; } = 2;

        public DateTime CreatedAt { get; set; } = DateTime.Now;

        public TrackProfile() { }

        [JsonIgnore]
        public double LastTrackPositionPercent { get; private set; }

        public TrackProfile(string gameCode, string carId, string trackId, double trackLength, string trackName) {
            GameCode = gameCode;
            CarId = carId;
            TrackId = trackId;
            TrackLength = trackLength;
            TrackName = string.IsNullOrEmpty(trackName) ? trackId : trackName;

            // The arrays stay null on this path, so PositionToIndex must not be called on an
            // invalidated profile.
            if (trackLength <= 0) {
                invalidated = true;
                return;
            }

            // The length is truncated: 5001 m / 2 gives 2500 slots, and the last partial metre has
            // none.
            Altitude = new double?[(int)(trackLength / CollectionMeters)];
            CollectedPoints = new int[Altitude.Length];

            X = new double?[Altitude.Length];
            Y = new double?[Altitude.Length];

            SaveMeta();
            // The lock is decided once, here; later saves check only for the lock file.
            if (Directory.Exists(GetFilePath(GameCode, TrackId, TrackLength))) {
                if (File.Exists(Path.Combine(GetFilePath(GameCode, TrackId, TrackLength), "track.lock"))) {
                    IsLocked = true;
                }

                var files = FileOP.GetFilesWithExtension(GetFilePath(GameCode, TrackId, TrackLength), "*.shmtp");
                if (files.Count() >= 4) {
                    IsLocked = true;
                }
            }
        }
        [JsonProperty] public string GameCode { get; private set; }
        [JsonProperty] public string CarId { get; private set; }
        [JsonProperty] public string TrackId { get; private set; }
        [JsonProperty] public double TrackLength { get; private set; }
        [JsonProperty] public string TrackName { get; private set; }

        public double?[] Altitude { get; set; }
        public double?[] X { get; set; }
        public double?[] Y { get; set; }

        /// <summary>
        /// Not written by Save, unlike Altitude, X and Y.
        /// </summary>
        [JsonIgnore]
        public int[] CollectedPoints { get; set; }

        [JsonIgnore]
        public double[] PitchMap { get; internal set; }

        [JsonIgnore]
        public double[] PitchMapRaw { get; internal set; }

        public bool IsInvalidated => invalidated;

        private bool Islocked { get; set; }

        public bool IsLocked { get; }

        private double[] oldCoordinates;

        private void LogProfiler(string reason) {
            if (!Islocked) { MotionLogging.Current.InfoFormat("Track profile invalid for this lap, " + reason); }
        }

        /// <summary>
        /// Treats the value as a lap fraction: on a 5000 m track, 0.5 gives 0.5*5000/2 = 1250. A
        /// value of 1.0 gives 2500, which is clamped to the last slot, 2499.
        /// </summary>
        public int PositionToIndex(double trackPositionPercent) {
            var index = (int)((trackPositionPercent) * TrackLength / CollectionMeters);
            return Math.Min(Altitude.Length - 1, index);
        }

        /// <summary>
        /// postSave runs on the background task's thread, after the profile and metadata are
        /// written.
        /// </summary>
        internal void Save(Action postSave) {
            if (invalidated) { MotionLogging.Current.Info("Track profile ignored"); return; }

            var path = Path.Combine(GetFilePath(GameCode, TrackId, TrackLength), CreatedAt.ToString("yyyy_MM_dd__HH_mm_ss_fff") + ".shmtp");
            // A track.lock file present at save time skips writing altogether.
            if (File.Exists(Path.Combine(GetFilePath(GameCode, TrackId, TrackLength), "track.lock"))) {
                return;
            }

            System.Threading.Tasks.Task.Run(() => {
                JsonExtensions.ToJsonFileCore(this, path, false, false);
                SaveMeta();
                MotionLogging.Current.Info("Track profile saved");
                postSave?.Invoke();
            });
        }

        private void SaveMeta() {
            var meta = new TrackProfileMetadata {
                CarId = CarId,
                GameCode = GameCode,
                TrackId = TrackId,
                TrackName = TrackName,
                TrackLength = TrackLength
            };
            JsonExtensions.ToJsonFileCore(meta, Path.Combine(GetFilePath(GameCode, TrackId, TrackLength), "metadata.shmtpmeta"), false, false);
        }

        /// <summary>
        /// The final folder is the length's ToString text, so the same track at another length gets
        /// a separate folder.
        /// </summary>
        public static string GetFilePath(string gameCode, string trackId, double trackLength) {
            return Path.Combine("PluginsData\\MotionTrackProfiles\\", FileOP.CleanFileName(gameCode), FileOP.CleanFileName(trackId), trackLength.ToString());
        }
    }
}
