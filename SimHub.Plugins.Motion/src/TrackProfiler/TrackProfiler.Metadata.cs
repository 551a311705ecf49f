/*
 * Describes one recorded track profile folder and manages its lock marker and saved record files.
 * The attribute adds change notification to the properties, and the folder, record count and lock
 * state are left out of JSON.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.Motion.TrackProfiler;
using System;
using System.IO;
using TaltaZa;


namespace SimHub.Plugins.Motion.TrackProfiler
{
    [AddINotifyPropertyChangedInterface]
    public class TrackProfileMetadata
    {
        public string GameCode { get; set; }

        public string CarId { get; set; }

        public string TrackId { get; set; }

        public double TrackLength { get; set; }
        [JsonIgnore]
        public int RecordCount { get; set; }
        public string TrackName { get; set; }

        [JsonIgnore]
        public string Folder { get; internal set; }

        private bool? islocked;
        [JsonIgnore]
        public bool Islocked
        {
            get
            {
                // Lock state is read from the track.lock file once and then cached.
                if (islocked == null)
                {
                    var lockfile = System.IO.Path.Combine(Folder, "track.lock");
                    islocked = File.Exists(lockfile);
                }
                return islocked.Value;
            }
            set
            {
                // Nothing happens when the state already matches; this check also reads the file
                // on first use.
                if (Islocked == value)
                {
                    return;
                }
                // The cached value changes even if the file write or delete below fails.
                islocked = value;
                var lockfile = System.IO.Path.Combine(Folder, "track.lock");
                if (!value)
                {
                    if (File.Exists(lockfile))
                    {
                        try { File.Delete(lockfile); }
                        catch (Exception) { }
                    }
                }
                else
                {
                    if (!File.Exists(lockfile))
                    {
                        try { File.WriteAllText(lockfile, ""); }
                        catch (Exception) { }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every .shmtp file in the folder, ignoring failures, and sets the count to 0
        /// regardless.
        /// </summary>
        internal void ClearRecords()
        {
            foreach (var file in FileOP.GetFilesWithExtension(Folder, "*.shmtp"))
            {
                try { File.Delete(file); } catch { }
            }
            RecordCount = 0;
        }
    }
}
