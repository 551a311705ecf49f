using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Tests.GraphicalDash
{
    /// <summary>
    /// A dashboard file names its item types, which the program finds by PluginFinder's DLL scan. Under Mono the scan
    /// finds no DLL (AssemblyHelper.GetDlls lowercases the paths) and keeps that empty result for the process: before
    /// any test runs, the program's resolve cache (PluginsData\Common\ResolveCache.json, read once by PluginFinder) is
    /// given the item types that the tests' dashboards hold, as the scan finds them on Windows.
    /// </summary>
    internal static class DashboardItemTypes
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void SeedResolveCache()
        {
            if (Type.GetType("Mono.Runtime") == null) return;
            MonoWindowsBase.Bind();
            Seed();
        }

        // Apart, so that the item types are loaded (when this is compiled) after WindowsBase is bound.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void Seed()
        {
            var itemTypes = new[] { typeof(TextItem), typeof(Layer), typeof(ArcGaugeItem) };
            var cache = new ResolveCache
            {
                Hash = string.Join("|", AssemblyHelper.GetDlls().Select(i => i + ";" + File.GetLastWriteTime(i))).GetMd5Hash(),
            };
            cache.AdditionalCaches["IGDashItem"] = itemTypes.Select(t => new KeyValuePair<string, string>(t.Assembly.Location, t.FullName)).ToList();
            cache.ToJsonFile("PluginsData\\Common\\ResolveCache.json", false);
            // PluginFinder reads the cache now, while the DLLs it hashes are the ones above.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(PluginFinder).TypeHandle);
        }
    }
}
