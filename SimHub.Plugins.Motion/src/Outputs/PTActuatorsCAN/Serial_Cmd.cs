using System;
using System.Runtime.InteropServices;

namespace SimHub.Plugins.Motion.Outputs.PTActuatorsCAN
{
    // 与驱动器相关函数
    // Functions related to the drive.
    public static class Serial_Cmd
    {
        // 开启串口
        // Open serial port
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Serial_OpenPort(Int32 portNo, Int32 baud);

        // 关闭串口
        // Close serial port
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Serial_ClosePort(Int32 portNo);

        //使能函数
        // Enable function
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CMD_Enable_motor(int portNo, Int32 id);

        //失能函数
        // Disable function
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CMD_Disable_motor(int portNo, Int32 id);

        // 操顺速模式使能函数
        // Enable Smooth-Speed Mode Function
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CMD_Enable_Speed_mode(int portNo, Int32 id);

        // 操顺速模式失能函数
        // Disable Smooth-Speed Mode Function
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CMD_Disable_Speed_mode(int portNo, Int32 id);

        // 重启函数
        // Restart Function
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CMD_Restart_motor(int portNo, Int32 id);

        // 急停函数
        // Emergency Stop Function
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CMD_Emergency_Stop_motor(int portNo, Int32 id);

        // 速度模式和位置模式都是按照速度加速度模式运行，电机需要在速度模式下才可以使用位置模式
        // Both speed mode and position mode run in speed acceleration mode
	    // Motors must be in speed mode to use position mode.

        // 速度模式函数
        // Speed Mode Function
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PV_Set(int portNo, Int32 id, Int32 vel_target, UInt32 accel, UInt32 decel);

        // 速度模式下速度变化函数
        // The speed change function in velocity mode
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PV_Set_Vel(int portNo, Int32 id, Int32 vel_target);

        // 速度模式下启动电机函数
        // Start the motor function in speed mode
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PV_start_motor(int portNo, Int32 id);

        // 速度模式下停止电机函数
        // Stop the motor function in speed mode
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PV_stop_motor(int portNo, Int32 id);

        //位置模式函数
        // Position mode function
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PP_Set(int portNo, Int32 id, Int32 vel_max, UInt32 accel, UInt32 decel);

        //位置模式相对运动函数（正为顺时针增加，反之亦然）
        // Relative motion function in position mode 
        // (positive is clockwise increment, and vice versa)
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PP_Inc_move(int portNo, Int32 id, Int32 pos_targe);

        //位置模式绝对运动函数
        // Absolute motion function in position mode
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PP_Abs_move(int portNo, Int32 id, Int32 pos_target);

        //位置模式绝对运动函数（增强更柔和）
        // Absolute Motion Function in Position Mode (Enhanced Softer)
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PP_Abs_move_enhance(int portNo, Int32 id, Int32 pos_target);

        // 操顺速和位置都可以用的设置最大扭矩函数
        // Function to set maximum torque for both velocity and position
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PT_Set_Torque(int portNo, Int32 id, Int32 torque);

        // 操顺速和位置都可以用的设置最大速度函数（必要）
        // Both velocity and position can be used to set the maximum velocity function (required)
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PT_Set_Speed(int portNo, Int32 id, Int32 vel_max);

        // 操顺速和位置都可以用的停止运动函数
        // Stop motion function with both velocity and position
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PP_stop_motor(int portNo, Int32 id);

        //归零模式函数
        // Zeroing mode function
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 HM_Set(int portNo, Int32 id, Int32 vel_max, Int32 low_vel_max, UInt32 accel, Int32 mode);

        // 归零模式下启动电机函数
        // Start the motor function in zero mode
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 HM_start_motor(int portNo, Int32 id);

        // 归零模式下停止电机函数
        // Stop the motor function in zero mode
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 HM_stop_motor(int portNo, Int32 id);

        //力矩模式函数
        // Torque mode function
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PT_Set(int portNo, Int32 id, Int32 vel_max, Int32 torque);

        // 力矩模式下启动电机函数
        // Start the motor function in torque mode
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PT_start_motor(int portNo, Int32 id);

        // 力矩模式下停止电机函数
        // Stop motor function in torque mode
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PT_stop_motor(int portNo, Int32 id);

        // 读当前位置函数
        // Function to read the current position
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetPosition(int portNo, Int32 id, ref Int32 pos_read);

        // 读当前电机状态函数
        // Function to read the current motor state
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetMotorStatus(int portNo, Int32 id, ref Int32 motor_status);

        // read version function
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetVersions(int portNo, Int32 id, ref Int32 Ver);

        // 获取所有电机使能状态
        // Get the enable status of all motors
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort Get_ALL_Enable_Status(int portNo);

        // 获取所有电机状态
        // Get all motors status
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort Get_ALL_Reached_Status(int portNo);

        // 获取所有电机错误状态
        // Get the error status of all motors
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort Get_ALL_Err_Status(int portNo);

        // 获取控制器版本号
        // Get the controller version
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort Get_Controller_Versions(int portNo);

        // 急停按钮状态是否正常:4 正常；else 异常
        // Whether the emergency button status is normal: 
        // 4 is normal; else is abnormal
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort Get_ES_Status(int portNo);

        // LED 指示灯: Status=0：灭，1：亮，2：闪烁。
        // LED indicator light: Status=0: Off, 1: On, 2: Flashing.
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 LED_Set(int portNo, int id, int Status);

        // Get_Controller_Online_Status:
        // return value: 1:online; 0:offline, 
        [DllImport("PT_MOTOR_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort Get_Controller_Online_Status(int portNo);

    }
}
