/*
 * Reads car data files either from a car's packed data.acd archive or from its loose data folder,
 * and can unpack a whole archive to disk. The static constructor installs the archive factory
 * before any reader is created. ReadDataFile is the entry point other helpers use to fetch a named
 * file's text for a car.
 */
using AcTools.AcdFile;

using SimHub;

using System;

using System.IO;


namespace ACSharedMemory
{
    public class ACDHelper
    {
        /// <summary>
        /// Runs once before the first use of the class, so Acd.Factory is set before ExtractAcd or
        /// ReadDataFile opens an AcdReader.
        /// </summary>
        static ACDHelper()
        {
            Acd.Factory = new AcdFactory();
        }

        /// <summary>
        /// Writes every entry of the archive as a text file into a "data_acd" folder beside it, for
        /// example C:\ac\cars\x\data.acd unpacks into C:\ac\cars\x\data_acd; existing files of the
        /// same name are overwritten.
        /// </summary>
        public static void ExtractAcd(string ACDPath)
        {
            var path = Path.Combine(Path.GetDirectoryName(ACDPath), "data_acd");
            System.IO.Directory.CreateDirectory(path);
            using (var f = new AcdReader(ACDPath))
            {
                // Entries are read one after another until the stream is used up.
                while (f.BaseStream.Position < f.BaseStream.Length)
                {
                    var entry = f.ReadEntry();

                    File.WriteAllText(Path.Combine(path, entry.Name), entry.ToString());
                }
            }
        }

        /// <summary>
        /// Checks the archive first, then the loose data folder, so a readable loose file wins over
        /// the archived copy. Returns null when neither holds the file.
        /// </summary>
        internal static string ReadDataFile(string filename, string carname, string gamePath)
        {
            string fileContent = null;
            var acdPath = Path.Combine(gamePath, "content", "cars", carname, "data.acd");
            var dataPath = Path.Combine(gamePath, "content", "cars", carname, "data", filename);
            if (File.Exists(acdPath))
                using (var f = new AcdReader(acdPath))
                {
                    while (f.BaseStream.Position < f.BaseStream.Length)
                    {
                        var entry = f.ReadEntry();
                        // The name match ignores case, and the scan stops at the first matching
                        // entry.
                        if (entry.Name.Equals(filename, StringComparison.OrdinalIgnoreCase))
                        {
                            fileContent = entry.ToString();
                            break;
                        }
                    }
                }

            if (File.Exists(dataPath))
            {
                // A failed read of the loose file is only logged, and any text already taken from
                // the archive is kept.
                try
                {
                    fileContent = File.ReadAllText(dataPath);
                }
                catch (Exception ee) 
                { 
                    SimHub.Logging.Current.Error(ee.ToString()); 
                }
            }

            return fileContent;
        }
    }
}
