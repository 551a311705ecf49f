/*
 * Wraps a serial command set for motor controllers. A port is opened with Serial_OpenPort and a
 * baud rate and closed with Serial_ClosePort, and every other call names a port number, with
 * per-motor calls also taking a motor id. Commands fall into families by prefix: PP calls take
 * position targets, PV calls take a velocity target, PT calls take speed and torque, and HM_Set
 * takes two speed limits, an acceleration and a mode.
 */
namespace SimHub.Plugins.Motion.Outputs.PTActuatorsCAN
{
    public interface ISerialCmdWrapper
    {
        int OpenedPortNo { get; }
        ushort Get_ES_Status(int portNo);
        int CMD_Disable_motor(int portNo, int id);
        int CMD_Emergency_Stop_motor(int portNo, int id);
        int CMD_Enable_motor(int portNo, int id);
        int CMD_Restart_motor(int portNo, int id);
        /// <summary>
        /// Per-motor reads return an int and deliver the value read through the ref argument, so
        /// the caller supplies the variable to be filled.
        /// </summary>
        int GetMotorStatus(int portNo, int id, ref int motor_status);
        int GetPosition(int portNo, int id, ref int pos_read);
        int GetVersions(int portNo, int id, ref int Ver);
        ushort Get_ALL_Enable_Status(int portNo);
        ushort Get_Controller_Versions(int portNo);
        ushort Get_ALL_Err_Status(int portNo);
        ushort Get_ALL_Reached_Status(int portNo);
        int HM_Set(int portNo, int id, int vel_max, int low_vel_max, uint accel, int mode);
        int HM_start_motor(int portNo, int id);
        int HM_stop_motor(int portNo, int id);
        int LED_Set(int portNo, int id, int Status);
        int PP_Abs_move(int portNo, int id, int pos_target);
        int PT_Set_Torque(int portNo, int id, int torque);
        int PT_Set_Speed(int portNo, int id, int vel_max);
        int PP_Abs_move_enhance(int portNo, int id, int pos_target);
        int PP_Inc_move(int portNo, int id, int pos_target);
        int PP_Set(int portNo, int id, int vel_max, uint accel, uint decel);
        int PP_stop_motor(int portNo, int id);
        int PT_Set(int portNo, int id, int vel_max, int torque);
        int PT_start_motor(int portNo, int id);
        int PT_stop_motor(int portNo, int id);
        int PV_Set(int portNo, int id, int vel_target, uint accel, uint decel);
        int PV_Set_Vel(int portNo, int id, int vel_target);
        int PV_start_motor(int portNo, int id);
        int PV_stop_motor(int portNo, int id);
        int Serial_ClosePort(int portNo);
        int Serial_OpenPort(int portNo, int baud);
        ushort Get_Controller_Online_Status(int portNo);
    }
}
