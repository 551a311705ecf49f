/*
 * Caches, per runtime type and property name, whether a changed property is ignored for web
 * updates and under which name it is sent. The first call for a pair resolves the public property
 * by reflection: it is ignored when it carries WebIgnoreAttribute or does not exist, and
 * WebUpdateNameAttribute can rename it. Later calls return the cached entry.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.Web
{
    internal class PropertyMetadata
    {
        public PropertyMetadata(bool isIgnored, string name, PropertyInfo propertyInfo)
        {
            IsIgnored = isIgnored;
            Name = name;
            PropertyInfo = propertyInfo;
        }

        public bool IsIgnored { get; }
        public string Name { get; }
        public PropertyInfo PropertyInfo { get; }

        internal static PropertyMetadata GetMetadatas(object source, PropertyChangedEventArgs e)
        {
            // Under contention GetOrAdd may run a factory more than once, but only one result is
            // stored and returned.
            var metadataDict = propertyMetadatas.GetOrAdd(source.GetType(), (_) =>
            {
                return new ConcurrentDictionary<string, PropertyMetadata>();
            });


            var metadata = metadataDict.GetOrAdd(e.PropertyName, (_) =>
            {
                var propertyInfo = source.GetType().GetProperty(e.PropertyName);
                if (propertyInfo != null)
                {
                    bool isIgnored = propertyInfo?.GetCustomAttributes(typeof(WebIgnoreAttribute), true)?.Length != 0;
                    string name = propertyInfo?.GetCustomAttribute<WebUpdateNameAttribute>(false)?.PropertyName ?? e.PropertyName;
                    return new PropertyMetadata(isIgnored, name, propertyInfo);
                }
                else
                {
                    // A name with no matching public property is cached as ignored with a null
                    // PropertyInfo.
                    return new PropertyMetadata(true, e.PropertyName, null);
                }
            });
            return metadata;
        }

        static ConcurrentDictionary<Type, ConcurrentDictionary<string, PropertyMetadata>> propertyMetadatas = new ConcurrentDictionary<Type, ConcurrentDictionary<string, PropertyMetadata>>();
    }
}
