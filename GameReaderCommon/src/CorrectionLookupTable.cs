/*
 * Holds per-car-model numeric offsets loaded from a JSON object of name-to-number pairs and adds
 * them to values passed in; the base class loads it on construction and reloads it under its lock
 * when the file changes.
 */
using System.Collections.Generic;
using System.IO;
using TaltaZa;
using TaltaZa.Extensions;

namespace GameReaderCommon
{
    public class CorrectionLookupTable : LookupBase
    {
        private Dictionary<string, double> entries = new Dictionary<string, double>();

        public CorrectionLookupTable(string filename)
            : base(filename)
        {
        }

        protected override void LoadFile(string filename, bool reload)
        {
            entries.Clear();

            if (File.Exists(filename))
            {
                try
                {
                    // A load that throws leaves the table empty, since entries was cleared above.
                    entries = JsonExtensions.FromJsonFile<Dictionary<string, double>>(filename);
                }
                catch
                {
                }
            }
            else
            {
                File.Create(filename).Dispose();
            }
        }

        public double GetValueOrDefault(string carModel, double value)
        {
            lock (syncRoot)
            {
                // A model with no entry adds 0, so the value comes back unchanged; e.g. 10 with a
                // stored 0.5 gives 10.5.
                return value + entries.GetValueOrDefault(carModel.ToLower(), 0);
            }
        }
    }
}
