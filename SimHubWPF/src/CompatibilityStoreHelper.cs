/*
 * Reads and caches the value names under the current user's compatibility assistant store registry
 * key, which other lookups treat as full executable paths. Preload starts the read on a worker
 * thread, so later calls to GetCompabilityStoreValues usually find the array already cached.
 */
using Microsoft.Win32;
using System.Threading.Tasks;

namespace SimHubWPF
{
    internal static class CompatibilityStoreHelper
    {
        private static string[] CompabilityStoreValues;
        private static object lockObject = new object();

        public static void Preload()
        {
            Task.Run(() => LoadCompatibilityStoreValuesInternal());
        }

        private static string[] LoadCompatibilityStoreValuesInternal()
        {
            // This fast path skips the lock, so only the first load pays for the registry read.
            return CompabilityStoreValues ?? LoadSlow();

            string[] LoadSlow()
            {
                lock (lockObject)
                {
                    // The cache is checked again under the lock, so two concurrent first callers
                    // read the registry once. A missing key caches an empty array, and the read is
                    // not retried.
                    return CompabilityStoreValues ?? (CompabilityStoreValues = Registry.CurrentUser
                       .OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Compatibility Assistant\Store")?.GetValueNames() ?? new string[0]);
                }

            }
        }

        public static string[] GetCompabilityStoreValues()
        {
            return LoadCompatibilityStoreValuesInternal();
        }
    }
}
