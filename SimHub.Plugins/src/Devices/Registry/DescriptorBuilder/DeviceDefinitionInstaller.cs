/*
 * Imports a .shdd or .shdp package into the Installed definitions folder by delegating to
 * Helpers.ImportFromShdd, passing the optional pre-import hook through unchanged.
 */
using DeviceDefinitions;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder;
using System.Threading.Tasks;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder {
    public class DeviceDefinitionInstaller {
        public static async Task<DescriptorContent> ImportInstalledFromShdd(string shddFile, System.Func<DescriptorContent, Task<bool>> beforeImport = null) {
            return await Helpers.ImportFromShdd(shddFile, Helpers.installedProjectsDir, beforeImport: beforeImport);
        }
    }
}
