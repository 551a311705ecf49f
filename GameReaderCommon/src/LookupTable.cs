/*
 * Maps strings through a file of key, tab, value lines, returning the key itself when it has no
 * entry. For builds each table lazily, LookupBase reloads it when the file changes, and with a
 * debugger attached each missing key is appended as a key-to-itself line.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System;
namespace GameReaderCommon
{
    public class LookupTable : LookupBase
    {
        private bool debug = Debugger.IsAttached;

        public DateTime LastfileWrite { get; private set; }

        public bool CaseInsensitive { get; }

        private Dictionary<string, string> entries = new Dictionary<string, string>();
        private HashSet<string> missingentries = new HashSet<string>();

        public LookupTable(string filename, bool caseInsensitive)
            : base(filename)
        {
            CaseInsensitive = caseInsensitive;
            // The base constructor's load ran before CaseInsensitive was set, so it used a
            // case-sensitive dictionary; this reload applies the ignore-case comparer.
            if (caseInsensitive)
            {
                LoadFile(filename, false);
            }
        }

        protected override void LoadFile(string filename, bool reload)
        {
            entries.Clear();

            if (File.Exists(filename))
            {
                if (CaseInsensitive)
                {
                    entries = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                }

                var lines = File.ReadAllLines(filename);

                foreach (var line in lines)
                {
                    // Lines without a tab are skipped and only the first two fields are used;
                    // blank keys are ignored, and for a repeated key the first line wins and later
                    // ones are only logged.
                    if (line.Contains("\t"))
                    {
                        var k = line.Split('\t')[0];
                        var v = line.Split('\t')[1];

                        if (!entries.ContainsKey(k) && !string.IsNullOrWhiteSpace(k))
                        {
                            entries.Add(k, v);
                        }
                        else if (!string.IsNullOrWhiteSpace(k))
                        {
                            SimHub.Logging.Current.Debug("Duplicate key " + k + " in " + filename);
                        }
                    }
                }

                return;
            }

            if (debug)
            {
                File.Create(filename).Dispose();
            }
        }

        public static Func<LookupTable> For(IGameManager game, string name, bool caseInsensitive = false)
        {
            Directory.CreateDirectory("LookupTables");

            LookupTable lookupTable = null;

            return () =>
            {
                if (lookupTable == null)
                {
                    // The path is relative to the current directory, e.g. LookupTables/<game
                    // name>.<name>.csv; the table is built on the first call of the returned
                    // function and reused after that.
                    lookupTable = new LookupTable(Path.Combine("LookupTables", game.GameName() + "." + name + ".csv"), caseInsensitive);
                }

                return lookupTable;
            };
        }

        public string GetValueOrDefault(string key)
        {
            var result = key;

            lock (syncRoot)
            {
                if (entries.TryGetValue(key, out result))
                {
                    return result;
                }
            }

            // Each missing key is logged once per table; in debug the appended key-tab-key line
            // changes the file, so the watcher reload then finds it. E.g. a missing "abc" returns
            // "abc" and adds the line abc, tab, abc.
            if (!missingentries.Contains(key))
            {
                SimHub.Logging.Current.Info("Missing key " + key + " in " + Filename + " lookup table");

                missingentries.Add(key);

                if (debug)
                {
                    var lines = File.ReadAllLines(Filename).ToList();

                    lines.Add(key + "\t" + key);

                    File.WriteAllLines(Filename, lines);
                }
            }

            return key;
        }
    }
}
