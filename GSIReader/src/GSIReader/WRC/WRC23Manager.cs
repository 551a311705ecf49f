/*
 * Supplies WRCManager with maximum RPM, current RPM and gear text taken from the raw fields of
 * NewData.
 */
using System;

namespace GSIReader.WRC
{
    public class WRC23Manager : WRCManager
    {
        public WRC23Manager()
        {
        }

        protected override double GD_MaxRpm()
        {
            return NewData.Raw.engine_max_rpm;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.engine_rpm;
        }

        protected override String GD_Gear()
        {
            // The raw gear value is passed to GetGear to produce the text.
            return GetGear(NewData.Raw.gear);
        }
    }
}
