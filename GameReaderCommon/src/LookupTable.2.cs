/*
 * File-backed lookup tables, each read from a tab-separated file and reloaded whenever the file
 * changes on disk. LookupBase starts a watcher and does the first load on construction; on each
 * change it waits, takes syncRoot and calls the subclass's LoadFile. Readers take the same lock.
 * CorrectionLookupTable maps numbers to numbers and interpolates between rows, while LookupTable
 * maps strings to strings and falls back to the key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace GameReaderCommon
{
    public abstract class LookupBase
    {
        /// <summary>
        /// LoadFile runs from this constructor, before subclass constructor bodies run. It works
        /// because subclass field initializers such as the dictionaries have already run, so that
        /// state must stay in initializers. The first load is not taken under syncRoot.
        /// </summary>
        public LookupBase(string filename)
        {
            Filename = filename;
            CreateFileWatcher(Filename);
            LoadFile(filename, false);
        }

        public string Filename { get; }

        protected readonly object syncRoot = new object();

        /// <summary>
        /// Directory and filter both come from Filename, and a relative name resolves against the
        /// current directory. Only Changed events trigger a reload.
        /// </summary>
        private void CreateFileWatcher(string path)
        {
            FileSystemWatcher watcher = new FileSystemWatcher()
            {
                Path = new FileInfo(Filename).DirectoryName,
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName,
                Filter = new FileInfo(Filename).Name
            };

            watcher.Changed += OnChanged;
            watcher.EnableRaisingEvents = true;
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            // Waits before rereading so a write still in progress is not read half-done.
            Thread.Sleep(500);
            lock (syncRoot)
            {
                this.LoadFile(Filename, true);
            }
        }

        protected abstract void LoadFile(string fileName, bool reload);
    }

    public class CorrectionLookupTable : LookupBase
    {
        public DateTime LastfileWrite { get; private set; }

        /// <summary>
        /// Parsed rows; the first occurrence of a key wins.
        /// </summary>
        Dictionary<double, double> entries = new Dictionary<double, double>();

        MathNet.Numerics.Interpolation.LinearSpline scaler;

        /// <summary>
        /// The file name joins game name, table name and car name: game "G", name "T" and car "C"
        /// give LookupTables/G.T.C.csv.
        /// </summary>
        public static CorrectionLookupTable For(IGameManager game, string name, string carName)
        {
            Directory.CreateDirectory("LookupTables");
            var filename = Path.Combine("LookupTables", game.GameName() + "." + name + "." + carName + ".csv");
            return new CorrectionLookupTable(filename);
        }

        public CorrectionLookupTable(string filename) : base(filename)
        {
        }

        /// <summary>
        /// Rows without a tab are skipped and only the first two columns are read; rows that fail
        /// double.Parse, which follows the current culture, are ignored. Two or more entries build
        /// a linear spline over ascending keys; fewer entries, or a failed build, leave no spline.
        /// A missing file is created empty.
        /// </summary>
        protected override void LoadFile(string filename, bool reload)
        {

            entries.Clear();
            if (File.Exists(filename))
            {
                var lines = File.ReadAllLines(filename);
                foreach (var line in lines)
                {
                    if (line.Contains("\t"))
                    {
                        try
                        {
                            var key = double.Parse(line.Split('\t')[0]);
                            var value = double.Parse(line.Split('\t')[1]);

                            if (!entries.ContainsKey(key))
                                entries.Add(key, value);
                            else
                                SimHub.Logging.Current.Warn($"Duplicate key {key} in {filename}");
                        }
                        catch
                        {

                        }
                    }
                }
                var orderedlist = entries.OrderBy(i => i.Key);
                try
                {
                    if (entries.Count > 1)
                    {
                        scaler = MathNet.Numerics.Interpolation.LinearSpline.Interpolate(orderedlist.Select(i => i.Key), orderedlist.Select(i => i.Value));
                    }
                    else
                    {
                        scaler = null;
                    }
                }
                catch
                {
                    scaler = null;
                }
            }
            else
            {
                File.Create(filename).Dispose();
            }
        }

        /// <summary>
        /// A single entry shifts the input by a constant: entry 10→12 maps 50 to 52. Two or more
        /// entries use the spline, and none returns the input unchanged.
        /// </summary>
        public double GetValueOrDefault(double value)
        {
            lock (syncRoot)
            {
                if (entries.Count == 1)
                {
                    return value - entries.First().Key + entries.First().Value;
                }
                else if (entries.Count > 1 && scaler != null)
                    return scaler.Interpolate(value);
                return value;
            }
        }
    }

    public class LookupTable : LookupBase
    {
        public DateTime LastfileWrite { get; private set; }

        bool debug = System.Diagnostics.Debugger.IsAttached;

        Dictionary<string, string> entries = new Dictionary<string, string>();
        HashSet<string> missingentries = new HashSet<string>();

        /// <summary>
        /// Returns a factory that builds the table on its first call and hands back the same
        /// instance afterwards, so the file is not read until needed.
        /// </summary>
        public static Func<LookupTable> For(IGameManager game, string name)
        {
            Directory.CreateDirectory("LookupTables");
            LookupTable res = null;
            return new Func<LookupTable>(() =>
            {
                if (res == null)
                    res = new LookupTable(Path.Combine("LookupTables", game.GameName() + "." + name + ".csv"));
                return res;
            });
        }

        public LookupTable(string filename) : base(filename)
        {
        }

        /// <summary>
        /// Empty or whitespace keys are skipped, and duplicates are logged while the first value is
        /// kept. A missing file is created only while a debugger is attached.
        /// </summary>
        protected override void LoadFile(string filename, bool reload)
        {
            entries.Clear();
            if (File.Exists(filename))
            {
                var lines = File.ReadAllLines(filename);
                foreach (var line in lines)
                {
                    if (line.Contains("\t"))
                    {
                        var key = line.Split('\t')[0];
                        var value = line.Split('\t')[1];
                        if (!entries.ContainsKey(key) && !string.IsNullOrWhiteSpace(key))
                            entries.Add(key, value);
                        else if (!string.IsNullOrWhiteSpace(key))
                            SimHub.Logging.Current.Debug($"Duplicate key {key} in {filename}");
                    }
                }
            }
            else
            {
                if (debug)
                {
                    File.Create(filename).Dispose();
                }
            }
        }

        /// <summary>
        /// A missing key returns the key itself and is logged once per key. With a debugger
        /// attached, the file also gets a key-tab-key row, which the watcher then reloads; an
        /// unknown "abc" returns "abc".
        /// </summary>
        public string GetValueOrDefault(string key)
        {
            lock (syncRoot)
            {
                string result = key;
                if (entries.TryGetValue(key, out result))
                {
                    return result;
                }
                else
                {
                    if (!missingentries.Contains(key))
                    {
                        SimHub.Logging.Current.Info($"Missing key {key} in {Filename} lookup table");
                        missingentries.Add(key);
                        if (debug)
                        {
                            var lines = File.ReadAllLines(Filename).ToList();
                            lines.Add(key + "\t" + key);
                            File.WriteAllLines(Filename, lines);
                        }
                    }
                }
                return key;
            }
        }
    }
}
