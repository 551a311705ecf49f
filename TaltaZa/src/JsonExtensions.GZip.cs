using System.IO;
using System.IO.Compression;
using System.Text;

namespace TaltaZa
{
    public static partial class JsonExtensions
    {
        /// <summary>
        /// Writes the object as JSON into a gzip file (through a temporary file, as ToJsonFile does).
        /// </summary>
        public static void ToJsonGZipFile(this object value, string fileName, bool prettyPrint = false)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            var temp = fileName + ".tmp";
            using (var stream = new GZipStream(File.Create(temp), CompressionMode.Compress))
            {
                var bytes = Encoding.UTF8.GetBytes(value.ToJson(prettyPrint));
                stream.Write(bytes, 0, bytes.Length);
            }
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            File.Move(temp, fileName);
        }

        /// <summary>
        /// The object as gzip-compressed JSON bytes (the content ToJsonGZipFile writes).
        /// </summary>
        public static byte[] ToJsonGZip(this object value, bool prettyPrint = false)
        {
            using (var output = new MemoryStream())
            {
                using (var stream = new GZipStream(output, CompressionMode.Compress))
                {
                    var bytes = Encoding.UTF8.GetBytes(value.ToJson(prettyPrint));
                    stream.Write(bytes, 0, bytes.Length);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// Reads a gzip JSON file; default when the file does not exist, a file that is not gzip JSON throws.
        /// </summary>
        public static T FromJsonGZipFile<T>(this string fileName)
        {
            if (!File.Exists(fileName))
            {
                return default(T);
            }
            using (var stream = new GZipStream(File.OpenRead(fileName), CompressionMode.Decompress))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
        }
    }
}
