using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TaltaZa;

namespace SimHub.Plugins
{
    /// <summary>
    /// Finds the types of the program's DLLs that a filter accepts, and keeps the result in the
    /// resolve cache (assembly file, type name) so that the next start skips the scan.
    /// </summary>
    public class Resolver
    {
        private readonly ResolveCache cache;
        private readonly Func<List<KeyValuePair<string, string>>> getter;
        private readonly Action<List<KeyValuePair<string, string>>> setter;
        private readonly Type searchedType;
        private readonly Func<Type, bool> filter;
        private List<Type> types;

        internal Resolver(ResolveCache cache, Func<List<KeyValuePair<string, string>>> getter, Action<List<KeyValuePair<string, string>>> setter, Type searchedType, Func<Type, bool> filter)
        {
            this.cache = cache;
            this.getter = getter;
            this.setter = setter;
            this.searchedType = searchedType;
            this.filter = filter;
        }

        public List<Type> GetPlugins()
        {
            // The lock is on the shared cache. Resolvers that share it never scan at once, and two
            // calls never scan twice.
            lock (cache)
            {
                if (types != null)
                {
                    // Callers get a copy, so they cannot change the kept list.
                    return types.ToList();
                }

                var cached = getter();
                if (cached != null)
                {
                    var fromCache = cached.Select(i => AssemblyHelper.GetAssembly(i.Key)?.GetType(i.Value)).ToList();
                    // The cache is used only if every entry still loads and passes the filter; a
                    // single stale entry, such as a removed DLL or renamed type, forces a full
                    // scan. An empty cached list passes this test, so an empty result is reused
                    // without scanning.
                    if (fromCache.All(t => t != null && filter(t)))
                    {
                        types = fromCache;
                        return types.ToList();
                    }
                }

                var found = new List<KeyValuePair<string, string>>();
                types = new List<Type>();
                foreach (var dll in AssemblyHelper.GetDlls())
                {
                    var assembly = AssemblyHelper.GetAssembly(dll);
                    if (assembly == null)
                    {
                        continue;
                    }

                    Type[] assemblyTypes;
                    try
                    {
                        assemblyTypes = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        // Some types failed to load; the ones that loaded are still searched.
                        assemblyTypes = e.Types.Where(t => t != null).ToArray();
                    }
                    catch (Exception e)
                    {
                        // Any other failure skips this DLL with a warning.
                        Logging.Current.Warn("Types of " + dll + " could not be read while looking for " + searchedType.Name, e);
                        continue;
                    }

                    foreach (var type in assemblyTypes.Where(filter))
                    {
                        types.Add(type);
                        // Stored as the DLL path and the type's full name, which is what the cache
                        // check rebuilds from.
                        found.Add(new KeyValuePair<string, string>(dll, type.FullName));
                    }
                }

                // The stored list is replaced even when the scan found nothing.
                setter(found);
                cache.RequestCacheSave();
                return types.ToList();
            }
        }
    }
}
