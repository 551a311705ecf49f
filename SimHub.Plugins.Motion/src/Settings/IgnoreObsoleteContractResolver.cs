/*
 * Builds Json.NET property contracts as the default resolver does, but any member marked
 * [Obsolete] gets a ShouldSerialize that always returns false. Such members are left out of the
 * output, while reading them back is unaffected.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Reflection;

namespace Simhub.Plugins.Motion.Settings
{
    public class IgnoreObsoleteContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var prop = base.CreateProperty(member, memberSerialization);
            var obsoleteAttribute = member.GetCustomAttribute<ObsoleteAttribute>();

            if (obsoleteAttribute != null)
            {
                prop.ShouldSerialize = _ => false; // Ignore during serialization
            }

            return prop;
        }
    }
}
