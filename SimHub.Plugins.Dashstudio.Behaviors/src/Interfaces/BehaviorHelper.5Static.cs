/*
 * Discovers which behavior classes can attach to a given control type and caches the result per
 * type. For each interface of the control that derives from IDashControl, it builds the matching
 * DashControlBehavior<T> type and scans every loaded assembly for concrete subclasses. It
 * instantiates each one once to read its name and category.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces
{
    public class BehaviorDescriptor
    {
        public string Name { get; set; }
        /// <summary>
        /// For example, category "Gauges" and name "Speed" give "[Gauges] Speed".
        /// </summary>
        public string CompleteName => $"[{Category}] {Name}";
        public string Category { get; set; }
        public Type Type { get; set; }
    }

    public static class BehaviorHelper
    {
        /// <summary>
        /// Filled once per control type, so assemblies loaded after the first lookup are not
        /// reflected for that type.
        /// </summary>
        static ConcurrentDictionary<Type, List<BehaviorDescriptor>> DescriptorCache = new ConcurrentDictionary<Type, List<BehaviorDescriptor>>();
        public static List<BehaviorDescriptor> GetBehaviorsFor(Type type)
        {
            if (!typeof(IDashControl).IsAssignableFrom(type))
            {
                // Non-control types get a fresh empty list that is not cached.
                return new List<BehaviorDescriptor>();
            }
            // The returned list is a copy, so callers cannot change the cached one; under
            // concurrent first calls the factory may run more than once, with one result kept.
            return DescriptorCache.GetOrAdd(type, k =>
            {
                var types = new List<BehaviorDescriptor>();
                foreach (var item in type.GetInterfaces())
                {
                    if (typeof(IDashControl).IsAssignableFrom(item))
                    {
                        var targetType = typeof(DashControlBehavior<>).MakeGenericType(item);
                        foreach (var i in AppDomain.CurrentDomain.GetAssemblies()
                            .SelectMany(s =>
                            {
                                try
                                {
                                    // Assemblies whose types cannot all be loaded are skipped
                                    // entirely.
                                    return s.GetTypes();
                                }
                                catch (Exception)
                                {
                                    return new Type[0];
                                }
                            }).Where(p =>
                            {
                                try
                                {
                                    return targetType.IsAssignableFrom(p) && !p.IsAbstract;
                                }
                                catch
                                {
                                    return false;
                                }
                            }))
                        {
                            try
                            {
                                // Needs a parameterless constructor; types that fail to construct
                                // or to report a name are silently left out.
                                var instance = Activator.CreateInstance(i) as DashControlBehaviorBase;
                                types.Add(new BehaviorDescriptor()
                                {
                                    Type = i,
                                    Name = instance.GetBehaviorName(),
                                    Category = instance.GetBehaviorCategory()
                                });
                            }
                            catch
                            { }
                        }
                    }
                }
                return types.OrderBy(i => i.Name).ToList();
            })
            .ToList();
        }


    }
}
