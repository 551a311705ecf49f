// Written for the game readers: JsonClone, which the Project CARS readers (and the motion
// part) call, and ToSecureJsonFile, which the iRacing reader calls; no TaltaZa file declared them.
using System.IO;
using Newtonsoft.Json;

namespace TaltaZa
{
    public static partial class JsonExtensions
    {
        /// <summary>
        /// A deep copy made by writing value to JSON and reading it back as value's own type.
        /// </summary>
        public static T JsonClone<T>(this T value)
        {
            if (value == null)
                return default(T);
            return (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(value), value.GetType());
        }

        /// <summary>
        /// Writes value as JSON next to fileName first and then puts it in place, so a crash
        /// mid-write never leaves a half-written fileName.
        /// </summary>
        public static void ToSecureJsonFile(this object value, string fileName, bool prettyPrint = true)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            Directory.CreateDirectory(folder);
            var temp = fileName + ".tmp";
            value.ToJsonFile(temp, prettyPrint);
            if (File.Exists(fileName))
                File.Delete(fileName);
            File.Move(temp, fileName);
        }
    }
}
