/*
 * Copies acceleration filter settings between two settings objects by serializing the source
 * filter to JSON and populating the target's existing filter instance with it.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using TaltaZa;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Contracts
{
    public static class IAccelerationEffectSettingsExtensions
    {
        public static void CopyAccelerationEffectSettings(this IAccelerationEffectSettings target, IAccelerationEffectSettings source)
        {
            JsonConvert.PopulateObject(source.AccelerationFilter.ToJson(false), target.AccelerationFilter);
        }
    }
}
