using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TaltaZa;
using TaltaZa.Extensions;
using WelraLix;

namespace SimHub.Plugins
{
    /// <summary>
    /// Helper class finding plugins
    /// </summary>
    public class PluginFinder
    {
        public static Resolver CorePluginResolver { get; } 
        public static Resolver MainMenuPluginResolver { get; }
        public static Resolver UserPluginResolver { get; }

        static ResolveCache Data;

        /// <summary>
        /// Builds the cache key before loading. It is an MD5 of every DLL path paired with its last
        /// write time, joined by "|". Adding, removing or rebuilding any DLL changes it.
        /// </summary>
        static PluginFinder()
        {
            //Read resolve cache from disk

            var hash = StringExtensions.GetMd5Hash(string.Join("|", AssemblyHelper.GetDlls().Select(i=>i + ";" + File.GetLastWriteTime(i))));

            // A missing or unreadable cache file is ignored here; the next line substitutes an
            // empty cache.
            try
            {
                Data = JsonExtensions.FromJsonFile<ResolveCache>("PluginsData\\Common\\ResolveCache.json");
            }
            catch
            {

            }
            Data = Data ?? new ResolveCache();

            //If hash mismatch, this means that the list of DLL's was modified by the user, all caches are discarded
            if (Data.Hash != hash)
            {
                // The assembly set changed, so every cached type list is dropped. The new hash is
                // stored so the next save records the current set.
                Data.UserPlugins = null;
                Data.CorePlugins = null;
                Data.Readers = null;
                Data.MainMenu = null;
                // GetResolver reads and writes this dictionary by key, so it is replaced rather
                // than nulled.
                Data.AdditionalCaches = new Dictionary<string, List<KeyValuePair<string, string>>>();
                Data.Hash = hash;
            }

            // Whenever the cache raises SaveCache, it is written back to disk.
            Data.SaveCache += Data_SaveCache;

            var pluginType = typeof(IPlugin);
            // Core plugins must implement both ICorePlugin and IPlugin and be concrete.
            CorePluginResolver = new Resolver(Data,
                () => Data.CorePlugins,
                v => Data.CorePlugins = v,
                typeof(ICorePlugin),
                (t) => typeof(ICorePlugin).IsAssignableFrom(t) && typeof(IPlugin).IsAssignableFrom(t)  && !t.IsAbstract);

            MainMenuPluginResolver = new Resolver(Data,
                () => Data.MainMenu,
                v => Data.MainMenu = v,
                typeof(IMainMenu),
                (t) => typeof(IMainMenu).IsAssignableFrom(t) && typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);

            // User plugins exclude core plugins and sub plugins. Main menu types are not excluded,
            // so a type that is both IMainMenu and IPlugin can appear here and in the main menu
            // list.
            UserPluginResolver = new Resolver(Data,
                () => Data.UserPlugins,
                v => Data.UserPlugins = v,
                typeof(IPlugin),
                (t) => 
                        !typeof(ICorePlugin).IsAssignableFrom(t)
                        && !t.IsAbstract
                        && !typeof(ISubPlugin).IsAssignableFrom(t)
                        && typeof(IPlugin).IsAssignableFrom(t)
                        && (pluginType == null || pluginType.IsAssignableFrom(t)));
        }

        /// <summary>
        /// Each call creates a new Resolver, but results are stored in AdditionalCaches under the
        /// key. Two calls with the same key share one entry, whatever type they search for.
        /// </summary>
        internal static Resolver GetResolver(string key, Type searchedType)
        {
            return new Resolver(Data,
                () => Data.AdditionalCaches.GetValueOrDefault(key),
                v => Data.AdditionalCaches[key] = v,
                searchedType, (t) => searchedType.IsAssignableFrom(t) && !t.IsAbstract);
        }

        private static void Data_SaveCache(object sender, EventArgs e)
        {
            SaveCache();
        }

        /// <summary>
        /// Gets the author of specified plugin from attribute PluginAuthor without instance (must be IPlugin type)
        /// </summary>
        /// <param name="pluginType"></param>
        /// <returns></returns>
        public static string GetAuthor(Type pluginType)
        {
            // Inherited attributes count; only the first one found is used. Returns null when the
            // type has none.
            var attributes = (PluginAuthorAttribute[])pluginType.GetCustomAttributes(typeof(PluginAuthorAttribute), true);
            if (attributes.Length > 0)
            {
                return attributes[0].name;
            }
            return null;
        }

        /// <summary>
        /// Returns plugins that are of ICorePlugin type
        /// </summary>
        /// <returns></returns>
        public static List<Type> GetCorePlugins()
        {
            return CorePluginResolver.GetPlugins();
        }

        /// <summary>
        /// Gets plugin description from attribute PluginDescription without instance (must be IPlugin type)
        /// </summary>
        /// <param name="pluginType"></param>
        /// <returns></returns>
        public static string GetDescription(Type pluginType)
        {
            // The translation key uses the simple type name, e.g. MyPlugin gives
            // "PluginDescription_MyPlugin". Types with the same name in different namespaces share
            // a key. The attribute text is the default, and is also returned if the lookup yields
            // null.
            var rt = SLoc.GetValue("PluginDescription_" + pluginType.Name, GetDescriptionInternal(pluginType));
            if (rt != null)
                return rt;
            return GetDescriptionInternal(pluginType);
        }
        /// <summary>
        /// Gets plugin description from attribute PluginDescription without instance (must be IPlugin type)
        /// </summary>
        /// <param name="pluginType"></param>
        /// <returns></returns>
        public static ITranslatableString GetTranslatableDescription(Type pluginType)
        {
            // Same lookup as GetDescription, but returns a translatable string. It falls back to a
            // constant built from the attribute text.
            var rt = TranslatableString.FromSLoc("PluginDescription_" + pluginType.Name, GetDescriptionInternal(pluginType));
            if (rt != null)
                return rt;
            return TranslatableString.FromConstant(GetDescriptionInternal(pluginType));
        }

        /// <summary>
        /// Gets the plugin name
        /// </summary>
        /// <param name="plugin"></param>
        /// <returns></returns>
        public static string GetName(IPlugin plugin)
        {
            return GetName(plugin.GetType());
        }
        /// <summary>
        /// Gets the plugin name
        /// </summary>
        /// <param name="plugin"></param>
        /// <returns></returns>
        public static ITranslatableString GetTranslatableName(IPlugin plugin)
        {
            return GetTranslatableName(plugin.GetType());
        }

        /// <summary>
        /// Gets plugin name from attribute PluginName without instance (must be IPlugin type)
        /// </summary>
        /// <param name="pluginType"></param>
        /// <returns></returns>
        public static string GetName(Type pluginType)
        {
            // Key is "PluginName_" plus the simple type name, with the PluginName attribute as the
            // default.
            var rt = SLoc.GetValue("PluginName_" + pluginType.Name, GetNameInternal(pluginType));
            if (rt != null)
                return rt;
            return GetNameInternal(pluginType);
        }
        /// <summary>
        /// Gets plugin name from attribute PluginName without instance (must be IPlugin type)
        /// </summary>
        /// <param name="pluginType"></param>
        /// <returns></returns>
        public static ITranslatableString GetTranslatableName(Type pluginType)
        {
            var rt = TranslatableString.FromSLoc("PluginName_" + pluginType.Name, GetNameInternal(pluginType));
            if (rt != null)
                return rt;
            return TranslatableString.FromConstant(GetNameInternal(pluginType));
        }

        /// <summary>
        /// Returns plugins that are of IPlugin type
        /// </summary>
        /// <returns></returns>
        public static List<Type> GetUserPlugins()
        {
            return UserPluginResolver.GetPlugins();
        }

        public static List<Type> GetMainMenuPlugins()
        {
            return MainMenuPluginResolver.GetPlugins();
        }

        /// <summary>
        /// Returns plugins that are of IPlugin type
        /// </summary>
        /// <returns></returns>
        public async static Task<List<Type>> GetUserPluginsAsync()
        {
            // Runs the scan on the thread pool so a caller such as the UI thread is not blocked
            // while assemblies are scanned.
            return await Task.Run(() =>
            {
                return GetUserPlugins();
            });
        }

        /// <summary>
        /// Return true if plugin is certified
        /// </summary>
        /// <param name="pluginType"></param>
        /// <returns></returns>
        public static bool IsCertified(Type pluginType)
        {
            var attributes = (CertifiedPluginAttribute[])pluginType.GetCustomAttributes(typeof(CertifiedPluginAttribute), true);
            if (attributes.Length > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Return true if plugin is addon
        /// </summary>
        /// <param name="pluginType"></param>
        /// <returns></returns>
        public static bool IsAddon(Type pluginType)
        {
            var attributes = (AddOnPluginAttribute[])pluginType.GetCustomAttributes(typeof(AddOnPluginAttribute), true);
            if (attributes.Length > 0)
                return true;
            return false;
        }

        public static bool IsBeta(Type pluginType)
        {
            var attributes = (BetaPluginAttribute[])pluginType.GetCustomAttributes(typeof(BetaPluginAttribute), true);

            if (attributes.Length > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Gets plugin addon info URL
        /// </summary>
        /// <param name="pluginType"></param>
        /// <returns></returns>
        public static string GetAddonInfoUrl(Type pluginType)
        {
            return ((AddOnPluginAttribute[]) pluginType.GetCustomAttributes(typeof(AddOnPluginAttribute), true))
                .FirstOrDefault()?.AddonInfoUrl;
        }

        // Return plugin description using PluginDescription and PluginDescrition attributes
        private static string GetDescriptionInternal(Type pluginType)
        {
            // PluginDescriptionAttribute takes precedence. PluginDescritionAttribute is read only
            // when the first is absent. Returns null when neither is present.
            var attributes = (PluginDescriptionAttribute[])pluginType.GetCustomAttributes(typeof(PluginDescriptionAttribute), true);
            if (attributes.Length > 0)
            {
                return attributes[0].description;
            }
            var attributes2 = (PluginDescritionAttribute[])pluginType.GetCustomAttributes(typeof(PluginDescritionAttribute), true);
            if (attributes2.Length > 0)
            {
                return attributes2[0].description;
            }
            return null;
        }
        // Return plugin name using the PluginName attribute
        private static string GetNameInternal(Type pluginType)
        {
            var attributes = (PluginNameAttribute[])pluginType.GetCustomAttributes(typeof(PluginNameAttribute), true);
            if (attributes.Length > 0)
            {
                return attributes[0].name;
            }
            return null;
        }


        private static void SaveCache()
        {
            // Serializes writes so concurrent saves never write the cache file at the same time.
            lock (typeof(PluginFinder))
            {
                Data.ToJsonFile("PluginsData\\Common\\ResolveCache.json", false);
            }
        }

    }
}
