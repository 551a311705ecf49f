/*
 * Declares the Native and External blocking modes as a separate type from the GenericMotors enum
 * with the same members.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.GenericResponseFilters;
using SimHub.Plugins.UI.Axis;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.Simagic
{
    public enum BlockingMode
    {
        Native,
        External
    }
}
