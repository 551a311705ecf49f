/*
 * Records each actuator command as it passes through. Every interface method builds a
 * name-to-value dictionary of its arguments and forwards the call unchanged to the wrapped
 * ISerialCmdWrapper. It then raises OnCall with the method name, those inputs, the return value
 * and any ref values as they stand after the call. The wrapper holds no state besides the wrapped
 * instance, so it can sit over any other implementation and its results are exactly the child's.
 * Inputs are captured before the call and outputs after it, so a subscriber sees both sides of
 * each ref parameter. If the child throws, no event is raised and the exception propagates to the
 * caller.
 */
using System.Collections.Generic;


namespace SimHub.Plugins.Motion.Outputs.PTActuatorsCAN;

/// <summary>
/// Implements the same interface it wraps, so it can replace a plain ISerialCmdWrapper at any call
/// site without changing callers, and wrappers can be nested.
/// </summary>
public class SerialCmdWrapperLog : ISerialCmdWrapper
{
    /// <summary>
    /// Every call is delegated to this instance. It is set once in the constructor and never
    /// reassigned, so every logged return value comes from it.
    /// </summary>
    private ISerialCmdWrapper childWrapper;
    /// <summary>
    /// The argument is stored without a null check. A null child only fails later, as a
    /// NullReferenceException on the first forwarded call or the first OpenedPortNo read.
    /// </summary>
    public SerialCmdWrapperLog(ISerialCmdWrapper Serial_Cmd)
    {
        this.childWrapper = Serial_Cmd;
    }
    /// <summary>
    /// Reads straight through to the child on each access, so it always shows the child's current
    /// value. Reading this property does not raise OnCall.
    /// </summary>
    public int OpenedPortNo {
        get {
            return childWrapper.OpenedPortNo;
        }
    }

    /// <summary>
    /// Raised synchronously on the calling thread after each forwarded call, with a null sender.
    /// Handlers finish before the method returns, so slow handlers delay the command's caller. With
    /// no subscribers the null-conditional invoke does nothing and the dictionaries are discarded.
    /// </summary>
    public event System.EventHandler<CallEventArgs> OnCall;

    public int Serial_OpenPort(int portNo, int baud)
    {
        // Arguments are boxed into the dictionary under their parameter names, so subscribers can
        // match entries to the interface signature by key.
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"baud", baud}
        };
        // The child's result is returned as is. This wrapper never checks or translates error
        // codes, so callers still have to interpret them.
        int _return = this.childWrapper.Serial_OpenPort(portNo, baud);
        // Left empty rather than null for methods without ref parameters, so subscribers can
        // enumerate OutArguments without a null check.
        Dictionary<string, object> OutArguments = new ()
        {
        };
        // MethodName is a string literal, so renaming the interface method changes nothing
        // subscribers see unless this text is edited as well.
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="Serial_OpenPort",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int Serial_ClosePort(int portNo)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo}
        };
        // Forwarded whether or not a port with this number was opened through this wrapper.
        // Whatever the child returns for that case is logged and returned unchanged.
        int _return = this.childWrapper.Serial_ClosePort(portNo);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="Serial_ClosePort",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int CMD_Enable_motor(int portNo, int id)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id}
        };
        // Both portNo and id reach the child exactly as given. No range checking happens at this
        // layer.
        int _return = this.childWrapper.CMD_Enable_motor(portNo, id);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="CMD_Enable_motor",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int CMD_Disable_motor(int portNo, int id)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id}
        };
        // Logged only after the child returns, so a subscriber never sees a disable that was not
        // actually attempted.
        int _return = this.childWrapper.CMD_Disable_motor(portNo, id);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="CMD_Disable_motor",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int CMD_Restart_motor(int portNo, int id)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id}
        };
        // The restart request goes to the child first. The event is built afterwards from the
        // already-captured inputs.
        int _return = this.childWrapper.CMD_Restart_motor(portNo, id);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="CMD_Restart_motor",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int CMD_Emergency_Stop_motor(int portNo, int id)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id}
        };
        // Logging runs only after the child returns, so subscriber handlers never delay the stop
        // command reaching the child.
        int _return = this.childWrapper.CMD_Emergency_Stop_motor(portNo, id);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="CMD_Emergency_Stop_motor",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int PV_Set(int portNo, int id, int vel_target, uint accel, uint decel)
    {
        // Five entries are recorded. accel and decel stay boxed as uint, so a subscriber that
        // unboxes them as int gets an InvalidCastException.
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id},
            {"vel_target", vel_target},
            {"accel", accel},
            {"decel", decel}
        };
        int _return = this.childWrapper.PV_Set(portNo, id, vel_target, accel, decel);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="PV_Set",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int PV_Set_Vel(int portNo, int id, int vel_target)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id},
            {"vel_target", vel_target}
        };
        // Unlike PV_Set, only the velocity target is logged here, under the same key "vel_target",
        // so logs of both methods can be compared by that key.
        int _return = this.childWrapper.PV_Set_Vel(portNo, id, vel_target);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="PV_Set_Vel",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int PV_start_motor(int portNo, int id)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id}
        };
        // Start and stop calls carry only portNo and id, so their logs hold two input entries and
        // no outputs.
        int _return = this.childWrapper.PV_start_motor(portNo, id);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="PV_start_motor",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int PV_stop_motor(int portNo, int id)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id}
        };
        int _return = this.childWrapper.PV_stop_motor(portNo, id);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="PV_stop_motor",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int PP_Set(int portNo, int id, int vel_max, uint accel, uint decel)
    {
        // The speed limit is keyed "vel_max" here, while PV_Set uses "vel_target". Subscribers
        // that filter by key must handle both names.
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id},
            {"vel_max", vel_max},
            {"accel", accel},
            {"decel", decel}
        };
        int _return = this.childWrapper.PP_Set(portNo, id, vel_max, accel, decel);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="PP_Set",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int PP_Inc_move(int portNo, int id, int pos_target)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id},
            {"pos_target", pos_target}
        };
        // pos_target is logged as the value passed in. The wrapper does not compute any absolute
        // position from it.
        int _return = this.childWrapper.PP_Inc_move(portNo, id, pos_target);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="PP_Inc_move",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int PP_Abs_move(int portNo, int id, int pos_target)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id},
            {"pos_target", pos_target}
        };
        // Logged identically to PP_Inc_move apart from MethodName, so the method name is the only
        // way to tell the two moves apart in the log.
        int _return = this.childWrapper.PP_Abs_move(portNo, id, pos_target);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="PP_Abs_move",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int PP_Abs_move_enhance(int portNo, int id, int pos_target)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id},
            {"pos_target", pos_target}
        };
        // A third position call with the same three inputs. Only the MethodName string
        // distinguishes it in the log.
        int _return = this.childWrapper.PP_Abs_move_enhance(portNo, id, pos_target);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="PP_Abs_move_enhance",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int PP_stop_motor(int portNo, int id)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id}
        };
        int _return = this.childWrapper.PP_stop_motor(portNo, id);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="PP_stop_motor",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int HM_Set(int portNo, int id, int vel_max, int low_vel_max, uint accel, int mode)
    {
        // Six entries with mixed types: accel is boxed as uint and every other value as int, so
        // each must be unboxed to its exact type.
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id},
            {"vel_max", vel_max},
            {"low_vel_max", low_vel_max},
            {"accel", accel},
            {"mode", mode}
        };
        int _return = this.childWrapper.HM_Set(portNo, id, vel_max, low_vel_max, accel, mode);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="HM_Set",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int HM_start_motor(int portNo, int id)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id}
        };
        // Homing start and stop follow the same two-argument pattern as the other mode start and
        // stop calls.
        int _return = this.childWrapper.HM_start_motor(portNo, id);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="HM_start_motor",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int HM_stop_motor(int portNo, int id)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id}
        };
        int _return = this.childWrapper.HM_stop_motor(portNo, id);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="HM_stop_motor",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public ushort Get_Controller_Versions(int portNo)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo}
        };
        // The ushort result is boxed as ushort in ReturnValue, unlike the int results of the
        // command methods. Subscribers must unbox it as ushort.
        ushort _return = this.childWrapper.Get_Controller_Versions(portNo);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="Get_Controller_Versions",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int PT_Set(int portNo, int id, int vel_max, int torque)
    {
        // Four inputs are recorded; torque and vel_max are both int and are boxed as such.
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id},
            {"vel_max", vel_max},
            {"torque", torque}
        };
        int _return = this.childWrapper.PT_Set(portNo, id, vel_max, torque);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="PT_Set",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int PT_Set_Torque(int portNo, int id, int torque)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id},
            {"torque", torque}
        };
        // Only the torque value is logged alongside port and id, mirroring PV_Set_Vel's
        // single-value update pattern.
        int _return = this.childWrapper.PT_Set_Torque(portNo, id, torque);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="PT_Set_Torque",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int PT_Set_Speed(int portNo, int id, int vel_max)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id},
            {"vel_max", vel_max}
        };
        // The speed is keyed "vel_max", matching the key PT_Set uses for the same value.
        int _return = this.childWrapper.PT_Set_Speed(portNo, id, vel_max);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="PT_Set_Speed",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int PT_start_motor(int portNo, int id)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id}
        };
        int _return = this.childWrapper.PT_start_motor(portNo, id);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="PT_start_motor",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int PT_stop_motor(int portNo, int id)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id}
        };
        int _return = this.childWrapper.PT_stop_motor(portNo, id);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="PT_stop_motor",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    /// <summary>
    /// pos_read is recorded here as the caller's incoming value. For example, passing 0 and
    /// receiving 1500 logs 0 under InputParameters and 1500 under OutArguments.
    /// </summary>
    public int GetPosition(int portNo, int id, ref int pos_read)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id},
            {"pos_read", pos_read}
        };
        // Passed by ref, so the child's write lands in the caller's variable and is also the value
        // copied into OutArguments below.
        int _return = this.childWrapper.GetPosition(portNo, id, ref pos_read);
        // Captured after the call, so this holds the value the child wrote back, or the unchanged
        // input if the child wrote nothing.
        Dictionary<string, object> OutArguments = new ()
        {
            {"pos_read", pos_read}
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="GetPosition",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int GetMotorStatus(int portNo, int id, ref int motor_status)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id},
            {"motor_status", motor_status}
        };
        // As with GetPosition, motor_status is logged once before the call and once after it, so a
        // subscriber can see whether the child changed it.
        int _return = this.childWrapper.GetMotorStatus(portNo, id, ref motor_status);
        Dictionary<string, object> OutArguments = new ()
        {
            {"motor_status", motor_status}
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="GetMotorStatus",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int GetVersions(int portNo, int id, ref int Ver)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo},
            {"id", id},
            {"Ver", Ver}
        };
        // Ver follows the same before-and-after capture. Its key keeps the parameter's original
        // capitalisation.
        int _return = this.childWrapper.GetVersions(portNo, id, ref Ver);
        Dictionary<string, object> OutArguments = new ()
        {
            {"Ver", Ver}
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="GetVersions",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public ushort Get_ALL_Enable_Status(int portNo)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo}
        };
        // A port-wide query with no id, so the log holds a single input entry and the ushort
        // result.
        ushort _return = this.childWrapper.Get_ALL_Enable_Status(portNo);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="Get_ALL_Enable_Status",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public int LED_Set(int portNo, int id, int Status)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo}
        };
        // id and Status are forwarded to the child unchanged, together with portNo.
        int _return = this.childWrapper.LED_Set(portNo, id, Status);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="LED_Set",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public ushort Get_ALL_Reached_Status(int portNo)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo}
        };
        // The ushort is returned unmodified. Any per-controller meaning of its bits comes from the
        // child.
        ushort _return = this.childWrapper.Get_ALL_Reached_Status(portNo);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="Get_ALL_Reached_Status",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public ushort Get_Controller_Online_Status(int portNo)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo}
        };
        // Same port-wide pattern as the other status queries: one input, an empty OutArguments and
        // a boxed ushort ReturnValue.
        ushort _return = this.childWrapper.Get_Controller_Online_Status(portNo);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="Get_Controller_Online_Status",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public ushort Get_ES_Status(int portNo)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo}
        };
        // Forwarded with no caching, so each call reaches the child and produces its own event.
        ushort _return = this.childWrapper.Get_ES_Status(portNo);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="Get_ES_Status",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
    public ushort Get_ALL_Err_Status(int portNo)
    {
        Dictionary<string, object> InputParameters = new ()
        {
            {"portNo", portNo}
        };
        // The last status query. Like every method here, it logs only after the child has
        // returned.
        ushort _return = this.childWrapper.Get_ALL_Err_Status(portNo);
        Dictionary<string, object> OutArguments = new ()
        {
        };
        OnCall?.Invoke(null, new CallEventArgs(){ MethodName="Get_ALL_Err_Status",InputParameters=InputParameters,ReturnValue=_return, OutArguments=OutArguments});
        return _return;
    }
}
