/*
 * Lets callers pass int acceleration to PP_Set and HM_Set; the value is cast to uint in the
 * default unchecked context, so -1 becomes 4294967295. The interface's own uint method wins
 * whenever it applies, for example with non-negative int constants.
 */
namespace SimHub.Plugins.Motion.Outputs.PTActuatorsCAN
{
    public static class WrapperExtensions
    {
        public static int PP_Set(this ISerialCmdWrapper wrapper, int portNo, int id, int vel_max, int accel, int decel)
        {
            return wrapper.PP_Set(portNo, id, vel_max, (uint)accel, (uint)decel);
        }

        public static int HM_Set(this ISerialCmdWrapper wrapper, int portNo, int id, int vel_max, int low_vel_max, int accel, int mode)
        {
            return wrapper.HM_Set(portNo, id, vel_max, low_vel_max, (uint)accel, mode);
        }
    }
}
