// Written for the wind device's settings (036 ShakeItWind, also called by 036 ShakeItV3's motors and 028's effect analyzer):
// JToken.Populate, which no TaltaZa file declared.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TaltaZa
{
    public static partial class JsonExtensions
    {
        /// <summary>
        /// Copies the token's values into the existing object; members the token lacks keep their values.
        /// </summary>
        public static void Populate(this JToken value, object target)
        {
            using (var reader = value.CreateReader())
            {
                JsonSerializer.CreateDefault().Populate(reader, target);
            }
        }
    }
}
