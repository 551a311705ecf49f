/*
 * Ties a settings class to the type T, so that its known device IDs come from the device lister of
 * BitmapDisplayBase<T>, keyed by SubFamilyId.
 */
using System.Collections;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public abstract class BitmapDisplaySettings<T>: BitmapDisplaySettings where T : BitmapDisplaySettings
    {
        protected BitmapDisplaySettings(string ledFileName):base(ledFileName)
        {
        }

        protected BitmapDisplaySettings()
        {
        }

        public override IEnumerable<string> GetIdList()
        {
            // The lister is fetched again on every call using the current SubFamilyId, so nothing
            // is cached here.
            return BitmapDisplayBase<T>.DeviceLister(SubFamilyId).GetKnownDevices();
        }
    }
}
