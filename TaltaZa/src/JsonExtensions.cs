// Written for GameReaderCommon: the JSON file helpers its callers use; no TaltaZa file declared them.
using System;
using System.IO;
using Newtonsoft.Json;

namespace TaltaZa
{
    /// <summary>
    /// Reads and writes objects as JSON files. The "WithVersionning" pair keeps the previous copies
    /// of a file as "file.1" (newest) to "file.N", and reads the newest copy that can be parsed.
    /// </summary>
    public static partial class JsonExtensions
    {
        /// <summary>
        /// A copy made by writing the object to JSON and reading it back; only what JSON carries
        /// is copied.
        /// </summary>
        public static T JsonCloneSimple<T>(this T value)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Newtonsoft.Json.JsonConvert.SerializeObject(value));
        }

        public static string ToJson(this object value, bool prettyPrint = true)
        {
            return JsonConvert.SerializeObject(value, prettyPrint ? Formatting.Indented : Formatting.None);
        }

        /// <summary>
        /// Writes to a temporary file first, so a failed write leaves the old file whole.
        /// </summary>
        public static void ToJsonFile(this object value, string fileName, bool prettyPrint = true)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            Directory.CreateDirectory(directory);
            var temp = fileName + ".tmp";
            File.WriteAllText(temp, value.ToJson(prettyPrint));
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            File.Move(temp, fileName);
        }

        /// <summary>
        /// As FromJsonFile, with the caller's serializer settings.
        /// </summary>
        public static T FromJsonFile<T>(this string fileName, JsonSerializerSettings settings)
        {
            if (!File.Exists(fileName))
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(fileName), settings);
        }

        /// <summary>
        /// Returns default when the file does not exist; a file that does not parse throws.
        /// </summary>
        public static T FromJsonFile<T>(this string fileName)
        {
            if (!File.Exists(fileName))
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(fileName));
        }

        /// <summary>
        /// Like FromJsonFile, but a file that cannot be read or parsed gives default too.
        /// </summary>
        public static T FromJsonFileOrDefault<T>(this string fileName)
        {
            try
            {
                return fileName.FromJsonFile<T>();
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Shifts the existing copies one place (file -> file.1 -> file.2 ...), dropping the oldest
        /// past maxVersions, then writes the new content.
        /// </summary>
        public static void ToJsonFileWithVersionning(this object value, string fileName, int maxVersions = 3)
        {
            value.ToJsonFileWithVersionning(fileName, forceIndented: true, maxVersions);
        }

        /// <summary>
        /// As above; the file is indented only when forceIndented is set.
        /// </summary>
        public static void ToJsonFileWithVersionning(this object value, string fileName, bool forceIndented, int maxVersions = 3)
        {
            if (File.Exists(fileName) && maxVersions > 0)
            {
                var oldest = fileName + "." + maxVersions;
                if (File.Exists(oldest))
                {
                    File.Delete(oldest);
                }
                for (int i = maxVersions - 1; i >= 1; i--)
                {
                    var from = fileName + "." + i;
                    if (File.Exists(from))
                    {
                        File.Move(from, fileName + "." + (i + 1));
                    }
                }
                File.Copy(fileName, fileName + ".1");
            }
            value.ToJsonFile(fileName, forceIndented);
        }

        /// <summary>
        /// Reads the file, or when it is missing or broken the newest earlier copy that parses;
        /// default when none does.
        /// </summary>
        public static T FromJsonFileWithVersionning<T>(this string fileName)
        {
            var candidate = fileName;
            for (int i = 0; File.Exists(candidate) || i == 0; i++)
            {
                try
                {
                    var res = candidate.FromJsonFile<T>();
                    if (res != null)
                    {
                        return res;
                    }
                }
                catch
                {
                }
                candidate = fileName + "." + (i + 1);
            }
            return default(T);
        }

        /// <summary>
        /// Reads the file, or when it is missing or broken the newest of its maxVersions earlier
        /// copies that parses; default when none does.
        /// </summary>
        public static T FromJsonFileWithVersionning<T>(this string fileName, int maxVersions)
        {
            for (int i = 0; i <= maxVersions; i++)
            {
                var candidate = i == 0 ? fileName : fileName + "." + i;
                try
                {
                    var res = candidate.FromJsonFile<T>();
                    if (res != null)
                    {
                        return res;
                    }
                }
                catch
                {
                }
            }
            return default(T);
        }
    }
}
