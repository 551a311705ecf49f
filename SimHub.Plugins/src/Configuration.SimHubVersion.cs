// Written for SimHub.Plugins: the program version its callers read (ProtectedFolderAlert, the device presets); no file declared it.
namespace SimHub.Plugins
{
    public static partial class Configuration
    {
        /// <summary>
        /// The version of this assembly, read once.
        /// </summary>
        public static VersionParser SimHubVersion { get; } = new VersionParser(typeof(Configuration).Assembly.GetName().Version.ToString());
    }
}
