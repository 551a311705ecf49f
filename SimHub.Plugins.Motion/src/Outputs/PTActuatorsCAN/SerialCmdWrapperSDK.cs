/*
 * Instance adapter over the static Serial_Cmd API: each method forwards its arguments unchanged to
 * the Serial_Cmd method of the same name and returns that result. This lets ISerialCmdWrapper
 * callers use the SDK through an interface. Every member is virtual, so a subclass can replace
 * single commands. The only state is OpenedPortNo, the port number last passed to Serial_OpenPort.
 */
namespace SimHub.Plugins.Motion.Outputs.PTActuatorsCAN
{
    public class SerialCmdWrapperSDK : ISerialCmdWrapper
    {
        /// <summary>
        /// Holds -1 until Serial_OpenPort is first called; Serial_ClosePort leaves it unchanged, so
        /// after a close it still holds the last opened number.
        /// </summary>
        public int OpenedPortNo { get; protected set; } = -1;

        public virtual int Serial_OpenPort(int portNo, int baud)
        {
            // Recorded before the SDK call, so it is updated even when the open returns a failure
            // code.
            OpenedPortNo = portNo;
            return Serial_Cmd.Serial_OpenPort(portNo, baud);
        }

        /// <summary>
        /// Port-wide status calls take only the port number and return the SDK's ushort untouched;
        /// per-motor calls also take the motor id.
        /// </summary>
        public virtual ushort Get_ES_Status(int portNo)
        {
            return Serial_Cmd.Get_ES_Status(portNo);
        }

        public virtual int Serial_ClosePort(int portNo)
        {
            return Serial_Cmd.Serial_ClosePort(portNo);
        }

        public virtual int CMD_Enable_motor(int portNo, int id)
        {
            return Serial_Cmd.CMD_Enable_motor(portNo, id);
        }

        public virtual int CMD_Disable_motor(int portNo, int id)
        {
            return Serial_Cmd.CMD_Disable_motor(portNo, id);
        }

        public virtual int CMD_Enable_Speed_mode(int portNo, int id)
        {
            return Serial_Cmd.CMD_Enable_Speed_mode(portNo, id);
        }

        public virtual int CMD_Disable_Speed_mode(int portNo, int id)
        {
            return Serial_Cmd.CMD_Disable_Speed_mode(portNo, id);
        }

        public virtual int CMD_Restart_motor(int portNo, int id)
        {
            return Serial_Cmd.CMD_Restart_motor(portNo, id);
        }

        public virtual int CMD_Emergency_Stop_motor(int portNo, int id)
        {
            return Serial_Cmd.CMD_Emergency_Stop_motor(portNo, id);
        }

        public virtual int PV_Set(int portNo, int id, int vel_target, uint accel, uint decel)
        {
            return Serial_Cmd.PV_Set(portNo, id, vel_target, accel, decel);
        }

        public virtual int PV_Set_Vel(int portNo, int id, int vel_target)
        {
            return Serial_Cmd.PV_Set_Vel(portNo, id, vel_target);
        }

        public virtual int PV_start_motor(int portNo, int id)
        {
            return Serial_Cmd.PV_start_motor(portNo, id);
        }

        public virtual int PV_stop_motor(int portNo, int id)
        {
            return Serial_Cmd.PV_stop_motor(portNo, id);
        }

        /// <summary>
        /// PP_Set and HM_Set take unsigned acceleration; WrapperExtensions adds overloads that
        /// accept int and cast it to uint.
        /// </summary>
        public virtual int PP_Set(int portNo, int id, int vel_max, uint accel, uint decel)
        {
            return Serial_Cmd.PP_Set(portNo, id, vel_max, accel, decel);
        }

        public virtual int PP_Inc_move(int portNo, int id, int pos_target)
        {
            return Serial_Cmd.PP_Inc_move(portNo, id, pos_target);
        }

        public virtual int PP_Abs_move(int portNo, int id, int pos_target)
        {
            return Serial_Cmd.PP_Abs_move(portNo, id, pos_target);
        }

        public virtual int PT_Set_Torque(int portNo, int id, int torque)
        {
            return Serial_Cmd.PT_Set_Torque(portNo, id, torque);
        }

        public virtual int PT_Set_Speed(int portNo, int id, int vel_max)
        {
            return Serial_Cmd.PT_Set_Speed(portNo, id, vel_max);
        }

        public virtual int PP_stop_motor(int portNo, int id)
        {
            return Serial_Cmd.PP_stop_motor(portNo, id);
        }

        public virtual int HM_Set(int portNo, int id, int vel_max, int low_vel_max, uint accel, int mode)
        {
            return Serial_Cmd.HM_Set(portNo, id, vel_max, low_vel_max, accel, mode);
        }

        public virtual int HM_start_motor(int portNo, int id)
        {
            return Serial_Cmd.HM_start_motor(portNo, id);
        }

        public virtual int HM_stop_motor(int portNo, int id)
        {
            return Serial_Cmd.HM_stop_motor(portNo, id);
        }

        public virtual int PT_Set(int portNo, int id, int vel_max, int torque)
        {
            return Serial_Cmd.PT_Set(portNo, id, vel_max, torque);
        }

        public virtual int PT_start_motor(int portNo, int id)
        {
            return Serial_Cmd.PT_start_motor(portNo, id);
        }

        public virtual int PT_stop_motor(int portNo, int id)
        {
            return Serial_Cmd.PT_stop_motor(portNo, id);
        }

        /// <summary>
        /// The ref argument is passed straight through, so the SDK writes the read position into
        /// the caller's own variable; GetMotorStatus and GetVersions work the same way.
        /// </summary>
        public virtual int GetPosition(int portNo, int id, ref int pos_read)
        {
            return Serial_Cmd.GetPosition(portNo, id, ref pos_read);
        }

        public virtual int GetMotorStatus(int portNo, int id, ref int motor_status)
        {
            return Serial_Cmd.GetMotorStatus(portNo, id, ref motor_status);
        }

        public virtual int GetVersions(int portNo, int id, ref int Ver)
        {
            return Serial_Cmd.GetVersions(portNo, id, ref Ver);
        }

        public virtual ushort Get_ALL_Enable_Status(int portNo)
        {
            return Serial_Cmd.Get_ALL_Enable_Status(portNo);
        }

        public virtual ushort Get_Controller_Versions(int portNo)
        {
            return Serial_Cmd.Get_Controller_Versions(portNo);
        }

        public virtual int LED_Set(int portNo, int id, int Status)
        {
            return Serial_Cmd.LED_Set(portNo, id, Status);
        }

        public virtual ushort Get_ALL_Reached_Status(int portNo)
        {
            return Serial_Cmd.Get_ALL_Reached_Status(portNo);
        }

        public virtual ushort Get_ALL_Err_Status(int portNo)
        {
            return Serial_Cmd.Get_ALL_Err_Status(portNo);
        }

        /// <summary>
        /// Kept separate from PP_Abs_move even though the arguments are the same; each forwards to
        /// its own SDK entry point.
        /// </summary>
        public virtual int PP_Abs_move_enhance(int portNo, int id, int pos_target)
        {
            return Serial_Cmd.PP_Abs_move_enhance(portNo, id, pos_target);
        }

        public virtual ushort Get_Controller_Online_Status(int portNo)
        {
            return Serial_Cmd.Get_Controller_Online_Status(portNo);
        }
    }
}
