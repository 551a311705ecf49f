// Written for the output plugins: the JSON-text reader that the Stream Deck helper, the
// device presets and SimuLight's capture areas call; no TaltaZa file declared it.
using Newtonsoft.Json;

namespace TaltaZa
{
    public static partial class JsonExtensions
    {
        /// <summary>
        /// Reads an object from JSON text. With throwOnError false, text that does not parse gives
        /// default instead of an exception.
        /// </summary>
        public static T FromJson<T>(this string json, bool throwOnError = true)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException) when (!throwOnError)
            {
                return default(T);
            }
        }
    }
}
