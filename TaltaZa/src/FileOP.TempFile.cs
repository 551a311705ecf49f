// Written for the AudioControl part: the temporary file that CachedSound converts a sound into; no
// TaltaZa file declared it.
using System.IO;

namespace TaltaZa
{
    public static partial class FileOP
    {
        /// <summary>
        /// A new empty file of a unique name in the user's temporary folder.
        /// </summary>
        public static string GetTempFileName()
        {
            return Path.GetTempFileName();
        }
    }
}
