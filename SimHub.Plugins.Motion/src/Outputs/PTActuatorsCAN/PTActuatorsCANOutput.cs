/*
 * Runs a motion output that drives CAN actuators through a serial command wrapper: starting opens
 * the port, checks that the controller is online, its version and its E-stop, enables the motors
 * and reads back which ones answered. Motors with no role are then dropped, homing runs on the
 * rest, and the code polls until all of them report calibrated before the motion speed is set. A
 * background task then moves every actuator from -1 to its park position. Each update re-sends
 * speed only when the settings change, refreshes the LEDs and E-stop, and sends one absolute
 * position per active motor. `startTask` is shared state: Stop, Park and Unpark all wait on it.
 */
using GameReaderCommon;

using SimHub.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.BeltDual;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Outputs.PTActuatorsCAN.UI;
using SimHub.Plugins.Motion.Setup.Review;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.PTActuatorsCAN
{
    public class PTActuatorsCANOutput : MotionOutputBase<PTActuatorsCANOutputSettings>
    {
        /// <summary>
        /// Transition from -1 to the park positions, started at the end of a successful
        /// StartInternal; StopInternal, Park and Unpark wait on it so their commands never run
        /// alongside it.
        /// </summary>
        protected Task startTask;

        /// <summary>
        /// Exists only while log-file output is enabled; fed one line per wrapper call by
        /// SerialCmdWrapper_OnCall and disposed on stop or when Allocate runs without logging.
        /// </summary>
        private AsyncLogger asyncLogger;

        /// <summary>
        /// Both the connection and the mapping review items are marked as required for this output.
        /// </summary>
        public PTActuatorsCANOutput()
        {
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Required);
        }

        /// <summary>
        /// Slots 0 to 6 get fixed roles, and slot 6 runs reversed; slots 7 and 8 get the belt roles
        /// only when the geometry has a non-standalone PTABeltDualAxis. ClearMissingRoles then
        /// resets any role not in the supplied roles. Slot index i is sent to the controller as
        /// motor number i+1.
        /// </summary>
        public override void TryLoadDefaultMapping(IEnumerable<ActuatorRole> roles, ICompositeGeometry newGeometry)
        {
            Settings.ActuatorOrderingSettings.CurrentRoles[0].Role = ActuatorRole.LinearCornerRearLeft;
            Settings.ActuatorOrderingSettings.CurrentRoles[1].Role = ActuatorRole.LinearCornerFrontLeft;
            Settings.ActuatorOrderingSettings.CurrentRoles[2].Role = ActuatorRole.LinearCornerFrontRight;
            Settings.ActuatorOrderingSettings.CurrentRoles[3].Role = ActuatorRole.LinearCornerRearRight;
            Settings.ActuatorOrderingSettings.CurrentRoles[4].Role = ActuatorRole.RearTractionLoss;
            Settings.ActuatorOrderingSettings.CurrentRoles[5].Role = ActuatorRole.SurgeAxis;
            Settings.ActuatorOrderingSettings.CurrentRoles[6].Role = ActuatorRole.FrontTractionLoss;
            Settings.ActuatorOrderingSettings.CurrentRoles[6].ReverseDirection = true;

            // The `as` cast yields null for other axis types, so the pattern match only succeeds
            // for a PTABeltDualAxis.
            if (newGeometry.ExtraAxis.Any(i => (i as PTABeltDualAxis) is PTABeltDualAxis multiAxis && !multiAxis.Standalone))
            {
                Settings.ActuatorOrderingSettings.CurrentRoles[7].Role = ActuatorRole.BeltLeft;
                Settings.ActuatorOrderingSettings.CurrentRoles[8].Role = ActuatorRole.BeltRight;
            }

            Settings.ActuatorOrderingSettings.ClearMissingRoles(roles);

        }

        /// <summary>
        /// Replaced by Allocate on every start; each call passes OpenedPortNo, and most callers
        /// treat a return of 0 as failure.
        /// </summary>
        protected ISerialCmdWrapper wrapper;

        /// <summary>
        /// Stopwatch reading at the previous logged call; used to print the gap between calls.
        /// </summary>
        private TimeSpan lasttime;

        public virtual bool IsBeltOnly => false;


        /// <summary>
        /// Restarted in Allocate when logging is enabled, so the logged timing deltas start from
        /// that point.
        /// </summary>
        private Stopwatch sw = Stopwatch.StartNew();

        /// <summary>
        /// The setting is clamped to 1..50 ms: 0 becomes 1, and 100 becomes 50.
        /// </summary>
        public override int RefreshRateMs => Settings.RefreshIntervalMs.Clamp(1, 50);

        public override string Name => "PT-Actuator CAN Controller";
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandPTActuator.png";
        public override Control SettingsControl => new UI.PTActuatorsCANOutputSettings() { Output = this };

        /// <summary>
        /// Zero-based indices of the motors that receive commands. The setter compares with
        /// HashSet.Equals, which is reference equality, so notification fires only when a different
        /// set instance is assigned. Later in-place removals raise nothing.
        /// </summary>
        HashSet<int> _activeMotors;
        public HashSet<int> ActiveMotors
        {
            get => _activeMotors;
            protected set
            {
                if (Equals(_activeMotors, value))
                    return;
                _activeMotors = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// MinValue makes the 400 ms window in UpdateEstop already expired, so the state stays None
        /// until a real E-stop reading occurs.
        /// </summary>
        private DateTime lastEStop = System.DateTime.MinValue;

        /// <summary>
        /// Packed speed settings recorded by SetMotionSpeed; SetMotionSpeedDebounced compares
        /// against it.
        /// </summary>
        private int lastSpeedSignature;

        /// <summary>
        /// Overridable filter applied in EnableAllMotors and GetEnabledMotors; here it accepts
        /// every index.
        /// </summary>
        protected virtual bool UseMotor(int idx) => true;

        public override IEnumerable<string> GetReservedSerialPorts()
        {
            if (!string.IsNullOrEmpty(Settings.SerialPort))
                yield return Settings.SerialPort;
        }

        /// <summary>
        /// Waits for the start transition first so it finishes before motors are stopped. The LEDs
        /// are then forced to 0 and each active motor is stopped. Exceptions are swallowed so that
        /// closing the port, detaching the log handler and setting Disconnected still happen.
        /// </summary>
        public override void StopInternal()
        {
            startTask?.Wait();

            try
            {
                SetLeds(0, true);
                if (ActiveMotors != null)
                {
                    foreach (var i in ActiveMotors)
                    {
                        if (IsBeltAxis(i))
                            wrapper.PT_stop_motor(wrapper.OpenedPortNo, i + 1);
                        else
                            wrapper.PP_stop_motor(wrapper.OpenedPortNo, i + 1);
                    }
                }
            }
            catch
            {
                //ignore
            }

            try
            {
                    // The port number is the text after the first three characters of the port
                    // name, e.g. "COM7" gives 7.
                    wrapper.Serial_ClosePort(int.Parse(Settings.SerialPort.Substring(3)));
            }
            catch
            {
                //ignore
            }

            // Detaching keeps a later wrapper or logger from receiving calls through this handler.
            if (wrapper is SerialCmdWrapperLog l)
                l.OnCall -= SerialCmdWrapper_OnCall;
            asyncLogger?.Dispose();
            asyncLogger = null;

            ConnectionState = OutputConnectionState.Disconnected;
        }

        protected override IEnumerable<string> GetOutputConfigurationErrorsInternal(bool ignoreAxisAssignment)
        {
            if (string.IsNullOrEmpty(Settings.SerialPort))
                yield return "Serial port not defined";
            else if (!SHSerialPort.GetPortNames().Contains(Settings.SerialPort))
                yield return $"Serial port {Settings.SerialPort} not found";
        }

        /// <summary>
        /// Only runs for a nonzero version other than 2; otherwise SafetyState is left as it was.
        /// Any positive reading stamps the time, and the state stays EStopped for 400 ms after the
        /// last one: a single reading at time t keeps EStopped until t+400 ms.
        /// </summary>
        protected void UpdateEstop()
        {
            if (Version > 0 && Version != 2)
            {
                bool isEstopError = wrapper.Get_ES_Status(wrapper.OpenedPortNo) > 0;
                if (isEstopError)
                {
                    lastEStop = System.DateTime.UtcNow;
                }

                SafetyState = (System.DateTime.UtcNow - lastEStop).TotalMilliseconds < 400 ? SafetyState.EStopped : SafetyState.None;
            }
        }

        /// <summary>
        /// Sends LED status 0 without force, so the LEDs are only rewritten when the previous
        /// status was something else.
        /// </summary>
        protected override void KeepAliveInternal(CompositeGeometryResult geometryResult)
        {

            UpdateEstop();
            SetLeds(0);
        }

        /// <summary>
        /// Steps run in a fixed order, and each helper sets the failure state itself before
        /// returning false or null. Any early return or exception leaves startTask unset, so no
        /// park transition runs.
        /// </summary>
        protected override void StartInternal()
        {
            ConnectionState = OutputConnectionState.Connected;

            Allocate();

            HashSet<int> enabledMotors = new HashSet<int>();
            try
            {
                if (!ConnectCheckVersionAndEstop())
                    return;

                if (!EnableAllMotors())
                    return;

                // GetEnabledMotors already logs the failure and sets its state before returning
                // null.
                enabledMotors = GetEnabledMotors();
                if (enabledMotors == null || !enabledMotors.Any())
                    return;

                // After this call enabledMotors and ActiveMotors are the same set instance, so the
                // calibration wait below also uses the role-filtered set.
                SetAndFilterActiveMotors(enabledMotors);

                if (!EnableAndStartCalibration(ActiveMotors))
                {
                    ConnectionState = OutputConnectionState.Failure;
                    LastErrorMessage = "Unable to enable motors";
                    return;
                }

                SetLeds(0, true);

                // Fails after 10 s if not every homed motor reports reached.
                if (!WaitForCalibration(enabledMotors))
                    return;

                // The speed is set only after homing and the post-calibration pause, so homing
                // runs with the homing parameters set earlier.
                PostCalibration();

                SetMotionSpeed();

                Thread.Sleep(100);

            }
            catch (Exception ex)
            {
                MotionLogging.Current.Error(ex);
                ConnectionState = OutputConnectionState.Failure;
                return;
            }

            // Sixteen start values of -1, which ToPosition maps to 0, the low end of travel, to
            // match the 16 values in the park lists.
            startTask = Task.Run(() =>
            {
                var defaultValues = GetParkPositions(Settings, true);
                DirectActuatorTransition(Enumerable.Repeat<double?>(-1d, 16).ToList(), defaultValues, Settings, 3000, 300);
            });
        }

        /// <summary>
        /// Outside assignation mode, motors whose role is None are removed; in assignation mode
        /// every enabled motor stays active. The loop iterates over a copy because removing from a
        /// HashSet while enumerating it throws.
        /// </summary>
        private void SetAndFilterActiveMotors(HashSet<int> enabledMotors)
        {
            ActiveMotors = enabledMotors;
            if (!IsAssignationMode)
            {
                foreach (var motor in ActiveMotors.ToList())
                {
                    bool isEmpty = GetActuatorRole(motor, Settings) is ActuatorRoleAssignment ara && ara.Role == ActuatorRole.None;
                    if (isEmpty)
                        ActiveMotors.Remove(motor);
                }
            }
        }

        /// <summary>
        /// Decodes the controller's enable bitmask with ParseResult, then keeps the indices
        /// UseMotor accepts. Either step yielding nothing sets Failure, records the message and
        /// returns null.
        /// </summary>
        protected HashSet<int> GetEnabledMotors()
        {
            ushort status = wrapper.Get_ALL_Enable_Status(wrapper.OpenedPortNo);
            MotionLogging.Current.Debug($"PTACAN Get_ALL_Enable_Status() = {status:x2}");

            MotionLogging.Current.Debug(CompleteName + $" : reported motors active mask 0x{status:x2}");
            var enabledMotors = new HashSet<int>(ParseResult(status));

            if (!enabledMotors.Any())
            {
                MotionLogging.Current.Error(CompleteName + $" : no motors active");
                ConnectionState = OutputConnectionState.Failure;
                LastErrorMessage = "No motors are active";
                return null;
            }

            MotionLogging.Current.Info(CompleteName + $" : motors active " + string.Join(", ", enabledMotors.Select(i => (i + 1))));

            var motorsToCalibrate = new HashSet<int>(enabledMotors.Where(i => UseMotor(i)));

            if (!motorsToCalibrate.Any())
            {
                MotionLogging.Current.Error(CompleteName + $" : no motors active");
                ConnectionState = OutputConnectionState.Failure;
                LastErrorMessage = "No motors are active";
                return null;
            }

            return motorsToCalibrate;
        }

        /// <summary>
        /// Reads reached status, pauses 1.5 s, then polls every 100 ms. The mask is only logged and
        /// checked when it changes; lastResult starts at -1, so the first poll is always checked.
        /// Once every required motor is present it waits 250 ms and succeeds. The 10 s timeout
        /// counts from after the initial pause.
        /// </summary>
        protected bool WaitForCalibration(HashSet<int> enabledMotors)
        {
            ushort result = wrapper.Get_ALL_Reached_Status(wrapper.OpenedPortNo);
            Thread.Sleep(1500);
            result = wrapper.Get_ALL_Reached_Status(wrapper.OpenedPortNo);

            int lastResult = -1;
            TimeSpan timeout = TimeSpan.FromSeconds(10);
            var timeStarted = DateTime.UtcNow;
            while (true)
            {
                result = wrapper.Get_ALL_Reached_Status(wrapper.OpenedPortNo);
                var calibratedMotors = ParseResult(result);

                if (lastResult != result)
                {
                    if (calibratedMotors.Count == 0)
                        MotionLogging.Current.Info($"{CompleteName} : Axis calibration completed ({result}) : None");
                    else
                    {
                        MotionLogging.Current.Info($"{CompleteName} : Axis calibration completed ({result}) :  {string.Join(", ", calibratedMotors.Select(i => (i + 1)))}");
                    }
                    lastResult = result;
                    if (calibratedMotors.ContainsAll(enabledMotors))
                    {
                        Thread.Sleep(250);
                        break;
                    }
                }

                if (DateTime.UtcNow - timeStarted > timeout)
                {
                    ConnectionState = OutputConnectionState.Failure;
                    LastErrorMessage = "Actuators calibration timeout";
                    MotionLogging.Current.Error(CompleteName + " Actuators calibration timeout");
                    return false;
                }

                Thread.Sleep(100);
            }

            return true;
        }


        /// <summary>
        /// For each motor, sets homing parameters and then starts homing, with 50 ms gaps. It stops
        /// at the first failed call, so motors earlier in the set may already be homing.
        /// </summary>
        protected bool EnableAndStartCalibration(HashSet<int> motorsToCalibrate)
        {
            MotionLogging.Current.Info($"{CompleteName} : Calibrating motors (vel_max: {Settings.GetHomingVelocityMax()}, low_vel_max: {Settings.GetHomingLowVelocityMax()}, accel: {Settings.GetHomingAcceleration()}, mode: 0)");
            foreach (var i in motorsToCalibrate)
            {
                if (!SetMotorsCalibrationParameters(i))
                {
                    return false;
                }

                Thread.Sleep(50);
                if (wrapper.HM_start_motor(wrapper.OpenedPortNo, i + 1) == 0)
                    return false;

                Thread.Sleep(50);
            }

            return true;
        }

        /// <summary>
        /// Indices 7 and 8, the belt slots in the default mapping, use fixed homing values; other
        /// motors use the settings. The final 0 is the mode shown as "mode: 0" in the start log.
        /// </summary>
        protected virtual bool SetMotorsCalibrationParameters(int i)
        {
            if (i == 7 || i == 8)
            {
                if (wrapper.HM_Set(wrapper.OpenedPortNo, i + 1, 1000, 1000, 5000, 0) == 0)
                {
                    return false;
                }
                return true;
            }

            if (wrapper.HM_Set(wrapper.OpenedPortNo, i + 1, Settings.GetHomingVelocityMax(), Settings.GetHomingLowVelocityMax(), Settings.GetHomingAcceleration(), 0) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With IsBeltAxis returning false for every index, the loop sends nothing and only the 500
        /// ms pause takes effect.
        /// </summary>
        protected void PostCalibration()
        {
            foreach (var i in ActiveMotors)
            {
                if (IsBeltAxis(i))
                {
                    wrapper.PT_Set(wrapper.OpenedPortNo, i + 1, 1000, 0);
                }
            }

            Thread.Sleep(500);
        }

        /// <summary>
        /// Enables indices 0 to 14 (motor numbers 1 to 15) with 100 ms between them. The first
        /// rejected enable sets Failure and stops, leaving later motors untouched.
        /// </summary>
        protected bool EnableAllMotors()
        {
            MotionLogging.Current.Info(CompleteName + $" : Starting motors");
            for (int i = 0; i < 15; i++)
            {
                if (UseMotor(i))
                {
                    if (wrapper.CMD_Enable_motor(wrapper.OpenedPortNo, i + 1) == 0)
                    {
                        ConnectionState = OutputConnectionState.Failure;
                        return false;
                    }
                    Thread.Sleep(100);
                }
            }

            return true;
        }

        protected bool ConnectCheckVersionAndEstop()
        {
            MotionLogging.Current.Info(CompleteName + $" : Starting PTACAN, Leds active {Settings.EnableLEDsTelemetryOutput}, Refresh rate {Settings.RefreshIntervalMs}ms");
            // A null SerialPort reaches int.Parse(null), which throws; StartInternal catches it
            // and sets Failure.
            if (wrapper.Serial_OpenPort(int.Parse(Settings.SerialPort?.Substring(3)), 115200) == 0)
            {
                SimHub.Logging.Current.Info(CompleteName + $" : PTACAN connection failed");
                ConnectionState = OutputConnectionState.Failure;
                return false;
            }


            // Only a status of exactly 1 counts as online.
            ushort status = wrapper.Get_Controller_Online_Status(wrapper.OpenedPortNo);
            if (status != 1)
            {
                ConnectionState = OutputConnectionState.Failure;
                LastErrorMessage = "Controller is offline";
                MotionLogging.Current.Error($"{CompleteName} :Controller is offline (result {status}).");
                return false;
            }

            MotionLogging.Current.Info($"{CompleteName} :Controller is online (result {status}).");
            Version = wrapper.Get_Controller_Versions(wrapper.OpenedPortNo);
            int retries = 0;
            // Retries up to 20 times at 100 ms intervals, about 2 s more, while the controller
            // reports version 0.
            while (Version == 0)
            {
                retries++;
                Thread.Sleep(100);
                Version = wrapper.Get_Controller_Versions(wrapper.OpenedPortNo);
                if (retries == 20)
                    break;
            }
            if (Version == 0)
            {
                ConnectionState = OutputConnectionState.Failure;
                LastErrorMessage = "Controller version is invalid";
                MotionLogging.Current.Error(CompleteName + " : Controller version is invalid.");
                return false;
            }

            MotionLogging.Current.Info(CompleteName + $" : controller version {Version}");

            // Version 30 is only logged as a warning; startup continues.
            if (Version == 30)
            {
                MotionLogging.Current.Warn(CompleteName + " : The new PT actuators provided SDK is not backward compatible with old controller firmware, please reach PTA to get the firmware update procedure and a temporary workaround : https://www.pt-actuator.com/contact/");
            }

            Thread.Sleep(250);

            // Runs after the 250 ms pause; for versions where UpdateEstop reads the status, any
            // E-stop reading blocks startup.
            UpdateEstop();
            if (SafetyState != SafetyState.None)
            {
                ConnectionState = OutputConnectionState.Failure;
                LastErrorMessage = "E-Stop is engaged";
                MotionLogging.Current.Error(CompleteName + " : E-Stop is engaged.");
                return false;
            }

            MotionLogging.Current.Info(CompleteName + " : PTACAN started");
            return true;
        }

        /// <summary>
        /// Always wraps the SDK wrapper in SerialCmdWrapperLog. With logging enabled it opens a log
        /// file named after the port and local start time and attaches OnCall. Otherwise it
        /// detaches the old handler and disposes the logger, so the new wrapper has no subscriber.
        /// </summary>
        protected void Allocate()
        {
            ISerialCmdWrapper w = new SerialCmdWrapperSDK();
            if (Settings.EnableLogfile)
            {
                asyncLogger = new AsyncLogger("Logs\\PTACan_" + Settings.SerialPort + "_" + DateTime.Now.ToString("yyyy_MM_dd__HH_mm_ss") + ".log");
                sw = Stopwatch.StartNew();

                lasttime = sw.Elapsed;
                var l = new SerialCmdWrapperLog(w);
                l.OnCall += SerialCmdWrapper_OnCall;
                wrapper = l;
            }
            else
            {
                if (wrapper is SerialCmdWrapperLog l)
                    l.OnCall -= SerialCmdWrapper_OnCall;
                asyncLogger?.Dispose();
                asyncLogger = null;
                wrapper = new SerialCmdWrapperLog(w);
            }
        }

        /// <summary>
        /// Returns false for every index, so all active motors take the position path (PP_*) and no
        /// belt branch runs here.
        /// </summary>
        private bool IsBeltAxis(int i) => false;

        /// <summary>
        /// Stores the new signature before sending, so a failed send is not retried by
        /// SetMotionSpeedDebounced until the settings change again. The first zero result from
        /// PP_Set sets Failure and skips the remaining motors.
        /// </summary>
        protected void SetMotionSpeed()
        {
            if (ActiveMotors.Any(i => !IsBeltAxis(i)))
            {
                MotionLogging.Current.Info(CompleteName + " : " + $"Setting motion speed (vel_max: {Settings.GetMotionVelocity()}, " + $"accel: {Settings.GetMotionAcceleration()}, decel: {Settings.GetMotionDeceleration()})");
            }

            if (ActiveMotors.Any(i => IsBeltAxis(i)))
            {
                MotionLogging.Current.Info(CompleteName + " : " + $"Setting belt speed (vel_max: {Settings.GetBeltVelocityMax()})");
            }

            lastSpeedSignature = GetSpeedSignature();
            Thread.Sleep(10);
            foreach (var i in ActiveMotors)
            {
                if (IsBeltAxis(i))
                {
                    wrapper.PT_Set_Speed(wrapper.OpenedPortNo, i + 1, Settings.GetBeltVelocityMax());
                }
                else
                {
                    int value = wrapper.PP_Set(wrapper.OpenedPortNo, i + 1, Settings.GetMotionVelocity(), Settings.GetMotionAcceleration(), Settings.GetMotionDeceleration());
                    Thread.Sleep(10);
                    if (value == 0)
                    {
                        ConnectionState = OutputConnectionState.Failure;
                        return;
                    }

                }
            }
        }

        /// <summary>
        /// Combines the motion velocity, acceleration, deceleration and belt velocity into one int
        /// by multiplying by 10000 between terms; it is only compared for equality with the stored
        /// value.
        /// </summary>
        private int GetSpeedSignature() => ((Settings.GetMotionVelocity() * 10000 + Settings.GetMotionAcceleration()) * 10000 + Settings.GetMotionDeceleration()) * 10000 + Settings.GetBeltVelocityMax();

        /// <summary>
        /// Called on every update; it sends commands only when one of the four packed speed
        /// settings has changed.
        /// </summary>
        protected void SetMotionSpeedDebounced()
        {
            if (lastSpeedSignature != GetSpeedSignature())
            {
                SetMotionSpeed();
            }
        }

        /// <summary>
        /// In assignation mode every one of the 16 outputs is parked at -1 instead of the
        /// role-based positions.
        /// </summary>
        protected override List<double?> GetParkPositions(PTActuatorsCANOutputSettings settings, bool park)
        {
            if (IsAssignationMode)
                return Enumerable.Repeat<double?>(-1, 16).ToList();

            return base.GetParkPositions(settings, park);
        }

        protected override bool UseParkPositionsFromRoles => true;

        /// <summary>
        /// Bit i+1 of the status maps to index i; bit 0 is ignored, and bits 1 to 15 cover indices
        /// 0 to 14. For example 0x000A (bits 1 and 3) gives indices 0 and 2, which are logged as
        /// motors 1 and 3.
        /// </summary>
        protected static List<int> ParseResult(ushort enabledMotorsStatus)
        {
            var result = new List<int>();

            for (byte i = 0; i < 15; i++)
            {
                var mask = (ushort)(1 << (i + 1));
                if ((enabledMotorsStatus & mask) > 0)
                    result.Add(i);
            }

            return result;
        }


        /// <summary>
        /// Waits for the start transition so park commands never run alongside it.
        /// </summary>
        protected override void Park(PTActuatorsCANOutputSettings settings)
        {

            startTask?.Wait();
            base.Park(settings);

        }

        /// <summary>
        /// Same wait as Park, so unpark commands never run alongside the start transition.
        /// </summary>
        protected override void Unpark(CompositeGeometryResult geometryResult, PTActuatorsCANOutputSettings settings)
        {
            startTask?.Wait();
            base.Unpark(geometryResult, settings);
        }

        /// <summary>
        /// Belt axes would default to -1; with IsBeltAxis always false, null is returned for every
        /// index.
        /// </summary>
        protected override double? GetUnassignedAxisValue(int idx, PTActuatorsCANOutputSettings settings)
        {
            if (IsBeltAxis(idx))
                return -1;

            return null;
        }

        protected override int GetParkDurationMS()
        {
            return Settings.ParkDuration;
        }

        /// <summary>
        /// Maps -1..1 linearly to 0..10000: -1 gives 0, 0 gives 5000, 0.5 gives 7500, and 1 gives
        /// 10000. The cast truncates toward zero, and inputs outside -1..1 give positions outside
        /// 0..10000.
        /// </summary>
        protected int ToPosition(double v) => (int)(((v + 1) / 2) * 10000);

        /// <summary>
        /// Each update checks speed, then LEDs from the latest game data, then E-stop, then sends
        /// positions. Controllers reporting version 10 or higher use the enhanced move call. A zero
        /// result sets Failure and throws, so the remaining motors get no position this cycle.
        /// </summary>
        protected override void UpdateInternal(CompositeGeometryResult geometryResult, PTActuatorsCANOutputSettings currentSettings)
        {
            SetMotionSpeedDebounced();

            var data = PluginManager.Instance.LastData;
            SetLeds(GetLedStatus(data));

            UpdateEstop();

            foreach (var i in ActiveMotors)
            {
                int result = 0;
                if (!IsBeltAxis(i))
                {
                    if (Version >= 10)
                        result = wrapper.PP_Abs_move_enhance(wrapper.OpenedPortNo, i + 1, ToPosition(GetAxisValue(geometryResult, i, currentSettings, false)));
                    else
                        result = wrapper.PP_Abs_move(wrapper.OpenedPortNo, i + 1, ToPosition(GetAxisValue(geometryResult, i, currentSettings, false)));
                }
                else
                {
                    result = wrapper.PT_Set_Torque(wrapper.OpenedPortNo, i + 1, ToPosition(GetAxisValue(geometryResult, i, currentSettings, false, -1)));
                }

                if (result == 0)
                {
                    LastErrorMessage = "PTA CAN Communication error";
                    ConnectionState = OutputConnectionState.Failure;
                    throw new Exception("PTA CAN Communication error");
                }
            }
        }

        /// <summary>
        /// Stays 0 until ConnectCheckVersionAndEstop reads a valid version; the setter notifies
        /// only when the value actually changes.
        /// </summary>
        private ushort _version;
        protected ushort Version
        {
            get => _version;
            private set
            {
                if (_version == value)
                    return;
                _version = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Starts at -1, which matches no status, so the first SetLeds call always sends.
        /// </summary>
        int lastStatus = -1;
        /// <summary>
        /// Does nothing when LED telemetry is disabled. Otherwise it skips a status equal to the
        /// last one sent unless force is set, which StopInternal and StartInternal use to rewrite
        /// 0.
        /// </summary>
        protected void SetLeds(int status, bool force = false)
        {
            if (Settings.EnableLEDsTelemetryOutput && (lastStatus != status || force))
            {
                wrapper.LED_Set(wrapper.OpenedPortNo, 1, status);
                lastStatus = status;
            }
        }

        /// <summary>
        /// Returns the first match in priority order: hazard 5, left 1, right 2, brake 3, reverse
        /// 4, else 0. A game that is not running also gives 0. Left indicator plus brake yields 1.
        /// </summary>
        protected int GetLedStatus(GameReaderCommon.GameData data)
        {
            if (data?.GameRunning == true && data.NewData is not null)
            {
                if (data.NewData.TurnIndicatorLeft > 0 && data.NewData.TurnIndicatorRight > 0) // hazard lights are on
                    return 5;

                if (data.NewData.TurnIndicatorLeft > 0) // left turn signal on
                    return 1;

                if (data.NewData.TurnIndicatorRight > 0) // right turn signal on
                    return 2;

                if (data.NewData.Brake > 0) // normal brake lights
                    return 3;

                if (data.NewData.Gear?.StartsWith("R") == true) // reverse only when nothing else triggered
                    return 4;
            }

            return 0;
        }

        /// <summary>
        /// Builds one line as "[HH:mm:ss.ffff +delta] Method(name:value, ...)". " =&gt; return" and
        /// "(name : value)" are appended when present. The delta is the stopwatch time since the
        /// previous call.
        /// </summary>
        private void SerialCmdWrapper_OnCall(object sender, CallEventArgs e)
        {
            var nt = sw.Elapsed;
            var elapsed = nt - lasttime;
            lasttime = nt;
            StringBuilder commandTextLine = new StringBuilder();
            StringBuilder commandText = new StringBuilder();
            commandTextLine.Append('[');
            commandTextLine.Append(DateTime.Now.ToString("HH:mm:ss.ffff"));
            commandTextLine.Append(elapsed.TotalMilliseconds.ToString(" +0.0000").PadLeft(8));
            commandTextLine.Append("] ");
            commandText.Append(e.MethodName);
            commandText.Append('(');
            commandText.Append(string.Join(", ", e.InputParameters.Select(x => $"{x.Key}:{x.Value}")));
            commandText.Append(')');
            var hasReturnValue = e.ReturnValue is not null;
            var hasOutParameters = e.OutArguments?.Any() == true;

            if (hasReturnValue || hasOutParameters)
            {
                commandText.Append($" =>");
                if (hasReturnValue)
                {
                    commandText.Append(' ');
                    commandText.Append(e.ReturnValue);
                }

                if (hasOutParameters)
                {
                    commandText.Append(" (");
                    commandText.Append(string.Join(", ", e.OutArguments.Select(x => $"{x.Key} : {x.Value}")));
                    commandText.Append(')');
                }
            }
            asyncLogger?.Log(commandTextLine.ToString() + commandText.ToString());
        }
    }
}
