namespace SimHub.Plugins.Motion.Geometry.Common
{
    internal static class SixDofInputExtensions
    {
        /// <summary>
        /// Whether the six primary axes and the pitch and roll offsets all stand at 0 (nothing to scale).
        /// </summary>
        internal static bool IsPrimaryandOffsetsZero(this SixDofInput input)
        {
            return input.Pitch == 0 && input.Roll == 0 && input.Yaw == 0 && input.Heave == 0 && input.Surge == 0 && input.Sway == 0
                && input.PitchOffset == 0 && input.RollOffset == 0;
        }
    }
}
