/*
 * Chooses between a primary and a secondary motion target; Primary is the default value.
 */
namespace SimHub.Plugins.Motion.Models
{
    public enum MotionTarget
    {
        Primary,
        Secondary
    }
}
