using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.Devices.UI
{
    /// <summary>
    /// What the registered devices say about the screens they hold: the revision ids of the branded DALRATRA and
    /// USBD480 NX screens of the device descriptors (ScreenUSBRequest.BrandedDalratra/BrandedUSBD480NX), sent with
    /// a screen's connection request as its known revisions.
    /// </summary>
    public static class DevicesDetector
    {
        public static List<int> KnownDalratraRevisions() => KnownRevisions(ScreenUSBRequest.DalratraScreenStandalone);

        public static List<int> KnownNXRevisions() => KnownRevisions(ScreenUSBRequest.USBD480NXScreenStandalone);

        private static List<int> KnownRevisions(USBRequest screen)
        {
            // The registries are found as the devices plugin finds them.
            return PluginFinder.GetResolver("DevicesPlugin", typeof(IDeviceDescriptorsRegistry)).GetPlugins()
                .SelectMany(t => ((IDeviceDescriptorsRegistry)Activator.CreateInstance(t)).GetDevices())
                .Select(d => d.ScreenDetectionDescriptor)
                .Where(s => s != null && s.RevisionId != 0 && s.iVID == screen.iVID && s.iPID == screen.iPID)
                .Select(s => s.RevisionId)
                .Distinct()
                .OrderBy(i => i)
                .ToList();
        }
    }
}
