/*
 * Writes each IRole as a single JSON string of its type's short name, a semicolon and its settings
 * text, and reads that string back into a new instance of the matching registered role type.
 */
using Newtonsoft.Json;
using NextionCommon.Mapping;
using System;
using System.Linq;

namespace SimHub.Plugins.OutputPlugins.Nextion.Roles
{
    public class RoleConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IRole);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var readValue = (string)reader.Value;
            var roleTypeName = readValue.Split(';').First();
            IRole instance = null;
            try
            {
                instance = Activator.CreateInstance(NextionMapping.RoleDefinitions.First(i => i.RoleType.Name == roleTypeName).RoleType) as IRole;
                // Settings get everything after the first semicolon: "A;x;y" gives type "A" and
                // settings "x;y"; without a semicolon IndexOf returns -1, so the whole string is
                // used.
                instance.Settings = readValue.Substring(readValue.IndexOf(";") + 1);
            }
            catch { }
            return instance;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var role = value as IRole;
            writer.WriteValue(role.GetType().Name + ";" + role.Settings);
        }
    }
}
