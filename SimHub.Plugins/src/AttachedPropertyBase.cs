/*
 * Holds an untyped value and its runtime type, both left out of JSON serialization.
 */
using Newtonsoft.Json;
using System;

namespace SimHub.Plugins
{
    public abstract class AttachedPropertyBase
    {
        [JsonIgnore]
        public object RawValue;
        [JsonIgnore]
        public Type type;
    }
}
