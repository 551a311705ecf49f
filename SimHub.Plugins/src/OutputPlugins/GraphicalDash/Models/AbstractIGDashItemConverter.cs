/*
 * Reads dashboard items from JSON into their concrete classes. It takes the "$Type" value, keeps
 * the type name before the first comma, picks the first plugin type with that full name that
 * implements IGDashItem and is not abstract, creates it and fills it from the same JSON object.
 * CanWrite is false, so serializing goes through the default path and never reaches WriteJson.
 */
using Newtonsoft.Json.Linq;

using System;
using System.Linq;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public class AbstractIGDashItemConverter : Newtonsoft.Json.JsonConverter
    {
        public override bool CanConvert(Type objectType) {
            return objectType == typeof(IGDashItem);
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer) {
            var jObject = JObject.Load(reader);

            var typeName = jObject["$Type"].Value<string>();
            // Example: "A.B.Item, Asm" becomes "A.B.Item", which is then compared with each
            // candidate type's FullName.
            typeName = typeName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).First();

            // Activator.CreateInstance(Type) needs a parameterless constructor on the chosen
            // class.
            var objectClass = Activator.CreateInstance(Resolver.GetPlugins().FirstOrDefault(x => x.FullName == typeName && typeof(IGDashItem).IsAssignableFrom(x) && !x.IsAbstract));
            serializer.Populate(jObject.CreateReader(), objectClass);
            return objectClass;
        }

        public override bool CanWrite {
            get {
                return false;
            }
        }

        /// <summary>
        /// Built once, when the type is initialized, and shared by every instance of the converter.
        /// </summary>
        public static Resolver Resolver { get; } = PluginFinder.GetResolver("IGDashItem", typeof(IGDashItem));

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer) {
            throw new NotSupportedException();
        }
    }
}
