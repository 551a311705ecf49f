/*
 * Copies only the EnableDynamicRangeCompression flag from the source settings to the target;
 * nothing else on either object changes.
 */
namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public static class IDynamicRangeCompressionSettingsExtensions
    {
        public static void CopySoftLimitSettings(this IDynamicRangeCompressionSettings target, IDynamicRangeCompressionSettings source)
        {
            target.EnableDynamicRangeCompression = source.EnableDynamicRangeCompression;
        }
    }
}
