// Written for 028's motion settings and track profiles: JsonCloneSimpleSameType and ToJsonFileCore, which no TaltaZa file declared.
using Newtonsoft.Json;

namespace TaltaZa
{
    public static partial class JsonExtensions
    {
        /// <summary>
        /// A copy of the given runtime type made by writing the object to JSON and reading it back.
        /// </summary>
        public static object JsonCloneSimpleSameType(this object value, System.Type type)
        {
            return JsonConvert.DeserializeObject(JsonConvert.SerializeObject(value), type);
        }

        /// <summary>
        /// Writes the object as JSON; with versionning the previous copies are kept (see ToJsonFileWithVersionning).
        /// </summary>
        public static void ToJsonFileCore(object value, string fileName, bool prettyPrint, bool versionning)
        {
            if (versionning)
            {
                value.ToJsonFileWithVersionning(fileName, prettyPrint);
            }
            else
            {
                value.ToJsonFile(fileName, prettyPrint);
            }
        }
    }
}
