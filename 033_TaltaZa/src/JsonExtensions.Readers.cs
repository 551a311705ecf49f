// Written for the game readers (issue 8): JsonClone, which the Project CARS readers (and the motion
// part) call and no TaltaZa file declared.
using Newtonsoft.Json;

namespace TaltaZa
{
    public static partial class JsonExtensions
    {
        /// <summary>
        /// A deep copy made by writing value to JSON and reading it back as T.
        /// </summary>
        public static T JsonClone<T>(this T value)
        {
            if (value == null)
                return default(T);
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
        }
    }
}
