using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace ACToolsUtilities.Serialisation
{
    /// <summary>
    /// Names the JSON key whose value a property takes when the key can't be a property name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class JsonDictAttribute : Attribute
    {
        public JsonDictAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }

    public static class JsonConverter
    {
        /// <summary>
        /// Copies the values of the keys named by each property's <see cref="JsonDictAttribute"/> into the target.
        /// </summary>
        public static void Fill<T>(T target, IDictionary<string, JToken> data)
        {
            if (target == null || data == null)
                return;

            foreach (var property in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var attribute = property.GetCustomAttribute<JsonDictAttribute>();
                if (attribute == null || !property.CanWrite)
                    continue;

                if (data.TryGetValue(attribute.Key, out var token) && token != null && token.Type != JTokenType.Null)
                {
                    property.SetValue(target, token.ToObject(property.PropertyType));
                }
            }
        }
    }
}
