// Written for the data plugins: ToJsonFile with serializer settings, which the telemetry
// recorder and ShakeIt's channel map export call; no TaltaZa file declared it.
using System.IO;
using Newtonsoft.Json;

namespace TaltaZa
{
    public static partial class JsonExtensions
    {
        /// <summary>
        /// Writes value as indented JSON with the given settings, through a temporary file like ToJsonFile.
        /// </summary>
        public static void ToJsonFile(this object value, string fileName, JsonSerializerSettings settings)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            var temp = fileName + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(value, Formatting.Indented, settings));
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            File.Move(temp, fileName);
        }
    }
}
