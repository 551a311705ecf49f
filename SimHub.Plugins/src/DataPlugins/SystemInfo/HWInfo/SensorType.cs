/*
 * Kinds of hardware sensor reading; Invalid comes first, so it is the zero default of an unset
 * value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace SimHub.Plugins.DataPlugins.SystemInfo.HWInfo
{
    public enum SensorType
    {
        Invalid,

        Temperature,

        Voltage,

        Fan,

        Current,

        Power,

        Clock,

        Usage,

        Other
    }
}
