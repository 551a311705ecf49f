// Written for GameReaderCommon: the file helpers its callers use; no TaltaZa file declared them.
using System.Collections.Generic;
using System.IO;

namespace TaltaZa
{
    public static partial class FileOP
    {
        /// <summary>
        /// Files of the folder (not its subfolders) whose extension is the one given, ".json" or "*.json" say.
        /// </summary>
        public static IEnumerable<string> GetFilesWithExtension(this string path, string extension)
        {
            extension = extension.TrimStart('*');
            return Directory.GetFiles(path, "*" + extension).Where(i => string.Equals(Path.GetExtension(i), extension, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Replaces each character that a file name may not hold by "_".
        /// </summary>
        public static string CleanFileName(this string fileName)
        {
            if (fileName == null) return null;
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, '_');
            }
            return fileName;
        }

        /// <summary>
        /// Whether the file exists; false for a null or empty path.
        /// </summary>
        public static bool Exists(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        /// <summary>
        /// Deletes the folder (with its content when recursive).
        /// </summary>
        public static void DeleteDirectory(string path, bool recursive)
        {
            Directory.Delete(path, recursive);
        }
    }
}
