using SimHub.Licensing;

namespace SimHub.Plugins
{
    /// <summary>
    /// The licence questions of the plugins, answered by SimHub.Licensing.
    /// </summary>
    public partial class PluginManager
    {
        public bool IsSimHubLicenceValid => GlobalLicenseManager.HasBaseLicense;

        public bool IsSimHubMotionLicenceInstalled => GlobalLicenseManager.HasMotionLicence();

        /// <summary>
        /// True only while both a base and a motion licence are active.
        /// </summary>
        public bool IsSimHubMotionLicenceValid => GlobalLicenseManager.HasActiveMotionLicence();
    }
}
