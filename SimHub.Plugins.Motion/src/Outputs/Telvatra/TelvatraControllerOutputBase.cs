/*
 * Drives a serial-connected motion controller: it opens the port, identifies the board and
 * firmware, pushes spike-filter settings, and on new enough firmware reads state, actuator
 * readiness, park positions and backtrack values. StartInternal retries base.StartInternal plus
 * ReadFirmwareData, then subscribes SerialPort_DataReceived, which parses unsolicited "SH:" and
 * "ST" lines into SystemStatus, SafetyState and motor-disconnect notices. The powered flag,
 * parkPositions and SystemStatus are shared between the startup path, the data-received handler
 * and the park/keep-alive overrides. Unpower sends the motor power-off command only after the
 * controller has reported ParkDone, and BeforeStartingMotion re-arms it.
 */
using Newtonsoft.Json;
using SimHub.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.Telvatra.UI;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
    /// <summary>
    /// With OptIn serialization, only members explicitly marked for Json.NET are written, so the
    /// runtime state fields below are not persisted.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class TelvatraControllerOutputBase<TSettings> : SerialOutputBase<TSettings>, ITelvatraControllerOutputBase where TSettings : TelvatraControllerOutputSettingsBase
    {
        /// <summary>
        /// True when the motors are considered powered; Unpower clears it before sending CMD62V so
        /// the command goes out once per park, and BeforeStartingMotion sets it again.
        /// </summary>
        private bool powered = true;
        /// <summary>
        /// Stays null until a CMD70 reply containing "SH:PPOS" is parsed; non-null enables
        /// HasPowerControl and the shorter software-park post-unpark delay.
        /// </summary>
        private List<double> parkPositions;

        /// <summary>
        /// Written by SetState from the data-received handler, by UpdateInternal (Online) and by
        /// EnableEnhancements (ParkDone); BeforeStoppingMotion and Unpower poll it for ParkDone.
        /// </summary>
        protected System_Status SystemStatus;
        /// <summary>
        /// Cleared by ResetControllerState at the start of every firmware read and assigned only
        /// after the whole read succeeds, so it is null while a read is in progress or after one
        /// fails.
        /// </summary>
        private TelvatraFirmwareData telvatraFirmwareData;

        #region UI Properties

        [JsonIgnore]
        public override string Name => "Telvatra AMC Controller (AASD15A)";

        [JsonIgnore]
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandTelvatra.png";

        /// <summary>
        /// Builds a fresh settings control on each access, bound to this output and its current
        /// Settings.
        /// </summary>
        public override Control SettingsControl => new UI.TelvatraAMCControllerOutputSettings
        {
            Output = this,
            TelvatraControllerOutputSettingsBase = Settings
        };

        public TelvatraFirmwareData TelvatraFirmwareData { get => telvatraFirmwareData; set => telvatraFirmwareData = value; }

        #endregion

        #region Serial Port

        /// <summary>
        /// DTR and RTS are set after the base call, so these values override whatever the base
        /// configured before the port opens.
        /// </summary>
        protected override void BeforeSerialOpen(ISerialPort serialPort)
        {
            base.BeforeSerialOpen(serialPort);
            serialPort.DtrEnable = false;
            serialPort.RtsEnable = false;
        }

        #endregion

        /// <summary>
        /// When true, ReadFirmwareData reads a second line after the RQM reply as the board type,
        /// and only board "2560" gets the CMD56 checks and enhancements.
        /// </summary>
        protected abstract bool ReadBoardType { get; }
        /// <summary>
        /// Version string compared by CheckMinimumVersion against the parsed firmware version to
        /// decide whether EnableEnhancements goes past logging.
        /// </summary>
        protected abstract string MinimumVersionForEnhancements { get; }
        /// <summary>
        /// Number of per-axis entries taken from the motor map, park-position and backtrack replies
        /// after the first entry is skipped.
        /// </summary>
        protected abstract int AxisToCheck { get; }

        // feature flags
        private bool HasPowerControl => parkPositions != null;
        /// <summary>
        /// The type reported by CMD56 must be in this list or ReadFirmwareData throws
        /// InvalidModelException; derived outputs can widen it.
        /// </summary>
        virtual protected List<string> ExpectedTypes() => new List<string> { "AASD" };
        protected override int GetUnParkStandbyDurationMS() => 100;
        protected override int GetUnParkInitialWaitMS() => 200;
        /// <summary>
        /// Never below 500 ms: a setting of 300 gives 500, a setting of 800 gives 800.
        /// </summary>
        protected override int GetUnParkWakeUpDelayMS() => Math.Max(500, Settings.SoftwareUnparkCalibrationDelayMs);

        /// <summary>
        /// Sends only the activation value; range and level are sent separately by
        /// SetControllerSpikeOptions, and SetSpikeSettings sends all options before any activation.
        /// For SafetySettings with "spv17" the written text is "spv171".
        /// </summary>
        protected void SetControllerSpikeActivation(ISerialPort sp, AMCSpikeFilterMode spikeFilterModeMain, string rangeCommand, string levelCommand, string activationCommand)
        {
            GetSpikeSettings(spikeFilterModeMain, out _, out _, out var activation);

            Thread.Sleep(20);

            // Modes other than Disabled and SafetySettings leave activation null, so nothing is
            // written for them.
            if (activation != null)
            {
                var t = activationCommand + activation.Value.ToString().PadLeft(1, '0');

                SerialPort.Write(t);
                Thread.Sleep(20);
                // Drains whatever the controller replied so it is not read later as a response to
                // another command.
                SerialPort.ReadExisting();
            }
        }

        /// <summary>
        /// Writes range and level as three-digit zero-padded values; for example range 23 with
        /// "spv15" becomes "spv15023" and level 157 with "spv16" becomes "spv16157". Each write is
        /// followed by a 20 ms wait and a drain of the reply.
        /// </summary>
        protected void SetControllerSpikeOptions(ISerialPort sp, AMCSpikeFilterMode spikeFilterModeMain, string rangeCommand, string levelCommand, string activationCommand)
        {
            GetSpikeSettings(spikeFilterModeMain, out var range, out var level, out var activation);

            Thread.Sleep(20);
            SerialPort.ReadExisting();

            // The second call in SetSpikeSettings passes a null range command, so for that channel
            // only the level is sent.
            if (range != null && rangeCommand != null)
            {
                var t = rangeCommand + range.Value.ToString().PadLeft(3, '0');

                SerialPort.Write(t);
                Thread.Sleep(20);
                SerialPort.ReadExisting();
            }

            if (level != null)
            {
                var t = levelCommand + level.Value.ToString().PadLeft(3, '0');

                SerialPort.Write(t);
                Thread.Sleep(20);
                SerialPort.ReadExisting();
            }
        }

        /// <summary>
        /// Maps a filter mode to controller values: Disabled gives activation 2, SafetySettings
        /// gives activation 1, and both use range 23 and level 157. Any other mode returns all
        /// three as null, which makes the callers send nothing.
        /// </summary>
        private static void GetSpikeSettings(AMCSpikeFilterMode spikeFilterModeMain, out int? range, out int? level, out int? activation)
        {
            range = null;
            level = null;
            activation = null;

            switch (spikeFilterModeMain)
            {
                case AMCSpikeFilterMode.Disabled: //disabled
                    activation = 2;
                    range = 23;
                    level = 157;
                    break;
                case AMCSpikeFilterMode.SafetySettings:
                    activation = 1;
                    range = 23;
                    level = 157;
                    break;
            }
        }

        /// <summary>
        /// All range/level options for both channels are sent before either activation value.
        /// </summary>
        protected virtual void SetSpikeSettings()
        {
            SetControllerSpikeOptions(SerialPort, Settings.SpikeFilterModeMain.AMCSpikeFilterMode, "spv15", "spv16", "spv17");
            SetControllerSpikeOptions(SerialPort, Settings.SpikeFilterModeTL.AMCSpikeFilterMode, null, "spv18", "spv19");

            SetControllerSpikeActivation(SerialPort, Settings.SpikeFilterModeMain.AMCSpikeFilterMode, "spv15", "spv16", "spv17");
            SetControllerSpikeActivation(SerialPort, Settings.SpikeFilterModeTL.AMCSpikeFilterMode, "spv15", "spv18", "spv19");
        }

        /// <summary>
        /// Each match below overwrites newState, so when a line matches several patterns the last
        /// matching check wins; for example a line starting "ST3" that also contains "SH:Active:"
        /// ends as Active, not (System_Status)3.
        /// </summary>
        protected void SetState(string platformState)
        {
            System_Status? newState = null;

            if (platformState.StartsWith("ST")) //Not active
            {
                int st;

                // Only the single character after "ST" is parsed, so "ST4" gives status 4 and a
                // non-digit there leaves newState unset.
                if (int.TryParse(platformState[2].ToString(), out st)) //ST command
                {
                    newState = (System_Status)st;
                }
            }

            if (platformState.Contains("SH:Offline:"))
            {
                newState = System_Status.Offline;
            }

            if (platformState.Contains("SH:Online:"))
            {
                newState = System_Status.Online;
            }

            if (platformState.Contains("SH:Park:"))
            {
                newState = System_Status.Park;
            }

            if (platformState.Contains("SH:StandBy:"))
            {
                newState = System_Status.StandBy;
            }

            if (platformState.Contains("SH:Force-OfflineON:"))
            {
                newState = System_Status.Force_OfflineON;
            }

            if (platformState.Contains("SH:Force-OfflineOFF:"))
            {
                newState = System_Status.Force_OfflineOFF;
            }

            if (platformState.Contains("SH:E-stopped:Servos-OFF:"))
            {
                newState = System_Status.E_stopped_Servos_OFF;
            }

            if (platformState.Contains("SH:E-stopped:Servos-Hold:"))
            {
                newState = System_Status.E_stopped_Servos_Hold;
            }

            if (platformState.Contains("SH:Active:"))
            {
                newState = System_Status.Active;
            }

            if (platformState.Contains("SH:Actuators_power_off:"))
            {
                newState = System_Status.Actuators_power_off;
            }

            // "SH:Park_Done:" does not contain "SH:Park:", so the two park checks never both
            // match.
            if (platformState.Contains("SH:Park_Done:"))
            {
                newState = System_Status.ParkDone;
            }

            // Logs and assigns only on an actual change, so repeated identical status lines
            // produce one log entry.
            if (newState != null && SystemStatus != newState)
            {
                SystemStatus = newState.Value;

                MotionLogging.Current.Info($"{CompleteName} : controller state : {SystemStatus}");
            }
        }

        /// <summary>
        /// Up to six attempts are made: failures with currentRetry 0 through 4 are retried after
        /// 500 ms, and the sixth failure is rethrown to the outer handlers. A
        /// ControllerStateException skips the retries. Each outer handler logs, records
        /// LastErrorMessage, marks the connection as failed and closes the port.
        /// </summary>
        protected override void StartInternal()
        {
            try
            {
                var currentRetry = 0;

                while (true)
                {
                    try
                    {
                        base.StartInternal();

                        ReadFirmwareData();

                        break;
                    }
                    catch (ControllerStateException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        if (currentRetry > 4)
                        {
                            throw;
                        }

                        Logging.Current.Warn($"{CompleteName} : controller did not respond to firmware informations requests, retrying ({e.Message})");
                        currentRetry++;

                        Thread.Sleep(500);
                        // The failed port is disposed and nulled so the next attempt starts
                        // without the previous port.
                        SerialPort?.Dispose();
                        SerialPort = null;
                    }
                }

                // The handler is attached only after startup, so the synchronous ReadLine calls in
                // ReadFirmwareData are not competing with it; removing it first keeps a restart
                // from subscribing twice.
                if (SerialPort?.IsOpen == true)
                {
                    SerialPort.ReadExisting();
                    SerialPort.DataReceived -= SerialPort_DataReceived;
                    SerialPort.DataReceived += SerialPort_DataReceived;
                }
            }
            catch (InvalidModelException ex)
            {
                MotionLogging.Current.Error(ex.ToString());
                LastErrorMessage = ex.Message;
                ConnectionState = OutputConnectionState.Failure;
                CloseSerialPort();
            }
            catch (FirmwareInfoException ex)
            {
                MotionLogging.Current.Error($"{CompleteName} : Could not read firmware informations, is your Telvatra firmware outdated ? " + ex.ToString());
                LastErrorMessage = "Could not read firmware informations, is your Telvatra firmware outdated ? " + ex.Message;
                ConnectionState = OutputConnectionState.Failure;
                CloseSerialPort();
            }
            catch (ControllerStateException cse)
            {
                MotionLogging.Current.Error($"{CompleteName} : {cse.Message}");
                LastErrorMessage = cse.Message;
                ConnectionState = OutputConnectionState.Failure;
                CloseSerialPort();
            }
            catch (Exception ex)
            {
                MotionLogging.Current.Error(ex.ToString());
                LastErrorMessage = ex.Message;
                ConnectionState = OutputConnectionState.Failure;
                CloseSerialPort();
            }
        }

        /// <summary>
        /// Sequence: RQM for type and version, optional board-type line, CMD56 for authoritative
        /// version/type/actuator count on checkable boards, spike settings, then enhancements on
        /// non-legacy boards. Failures other than ControllerStateException and
        /// InvalidModelException surface as FirmwareInfoException carrying only the message.
        /// </summary>
        private void ReadFirmwareData()
        {
            ResetControllerState();

            var isLegacyBoard = false;

            if (SerialPort?.IsOpen == true)
            {
                try
                {
                    var firmwareData = new TelvatraFirmwareData();

                    // Replies are expected to end in CRLF; each ReadLine below uses a 3000 ms read
                    // timeout.
                    SerialPort.NewLine = "\r\n";
                    SerialPort.ReadTimeout = 3000;

                    Thread.Sleep(100);
                    SerialPort.ReadExisting();
                    SerialPort.DiscardInBuffer();
                    SerialPort.DiscardOutBuffer();

                    SerialPort.Write("RQM");

                    var rqmReply = SerialPort.ReadLine();

                    // The reply must begin with "AMC" or "Telvatra"; its ':' fields give the type
                    // at index 0 and the version at index 3, and a reply with fewer than four
                    // fields fails with an index error that becomes a FirmwareInfoException.
                    if (rqmReply.StartsWith("AMC") || rqmReply.StartsWith("Telvatra"))
                    {
                        var data = rqmReply.Split(':');
                        // Version starts null, so concatenating yields just the fourth field.
                        firmwareData.Version += data[3];
                        firmwareData.Type = data[0];
                    }
                    else
                        throw new Exception($"Invalid RQM controller response : {rqmReply}");

                    if (ReadBoardType)
                    {
                        var boardTypeHere = SerialPort.ReadLine();
                        // A board-type line such as "C:2560" becomes "2560".
                        firmwareData.BoardType = boardTypeHere.TrimStart("C:", StringComparison.Ordinal);
                    }

                    // Boards are treated as legacy only when a board type was read and it is not
                    // "2560"; legacy boards skip CMD56 and EnableEnhancements but still receive
                    // the spike settings.
                    if (firmwareData.BoardType == "2560" || ReadBoardType == false) //can we do checks ?
                    {
                        firmwareData.CanDoGenuineCheck = true;

                        SerialPort.ReadExisting();
                        Thread.Sleep(100);
                        SerialPort.Write("CMD56");

                        var info = SerialPort.ReadLine();
                        if (info.StartsWith("data"))
                        {
                            var infoParts = info.Split(':');
                            // From a "data" reply the version is fields 1 and 2 joined, the type
                            // field 3 and the actuator count field 5; the count must parse as an
                            // integer or the read fails.
                            firmwareData.Version = infoParts[1] + infoParts[2];
                            firmwareData.Type = infoParts[3];
                            firmwareData.ActuatorsCount = int.Parse(infoParts[5]);

                        }
                        else
                            throw new Exception($"Invalid CMD56 controller response {info}");

                        //check type
                        if (!ExpectedTypes().Contains(firmwareData.Type))
                            throw new InvalidModelException($"Invalid controller model/settings, expected {string.Join(", ", ExpectedTypes())}, got {firmwareData.Type}");

                        // Strips a leading "v" so CheckMinimumVersion receives a numeric string,
                        // for example "v1.2" becomes "1.2".
                        firmwareData.Version = firmwareData.Version?.TrimStart("v", StringComparison.Ordinal);
                    }
                    else
                    {
                        firmwareData.CanDoGenuineCheck = false;
                        isLegacyBoard = true;
                    }

                    // get spike settings
                    Thread.Sleep(100);
                    SerialPort.ReadExisting();

                    SetSpikeSettings();

                    if (!isLegacyBoard)
                    {
                        EnableEnhancements(firmwareData);
                    }

                    // Assigned after EnableEnhancements so the stored record already carries the
                    // active-motor, park-position and backtrack text filled in there.
                    telvatraFirmwareData = firmwareData;

                    Thread.Sleep(100);
                    // A final RQM is sent and its reply drained, leaving the input buffer empty
                    // before the data-received handler is attached.
                    SerialPort.Write("RQM");
                    Thread.Sleep(50);
                    SerialPort.ReadExisting();
                    Thread.Sleep(100);
                }
                catch (ControllerStateException)
                {
                    throw;
                }
                catch (InvalidModelException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new FirmwareInfoException($"Unable to read firmware informations : {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Runs before every firmware read so a reconnect does not reuse park positions, power
        /// state or firmware data from the previous session.
        /// </summary>
        private void ResetControllerState()
        {
            parkPositions = null;
            powered = false;
            parkPositions = null;
            telvatraFirmwareData = null;
        }

        /// <summary>
        /// Reads complete lines while bytes are available; any exception, such as a read timing out
        /// on a partial line, drains the buffer and ends the loop so the handler never throws.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SHSerialDataReceivedEventArgs e)
        {
            var port = sender as ISerialPort;

            while (port.IsOpen && port.BytesToRead > 0)
            {
                try
                {
                    var data = port.ReadLine();

                    SetState(data);

                    // An "SH:E-stopped:" line latches SafetyState to EStopped until an
                    // "SH:Active:" line clears it.
                    if (data.Contains("SH:E-stopped:"))
                    {
                        SafetyState = SafetyState.EStopped;
                    }

                    if (data.Contains("SH:Active:"))
                    {
                        SafetyState = SafetyState.None;
                    }

                    if (data.StartsWith("SH:M$B"))
                    {
                        var mapData = data.Replace("SH:M$B", "").Replace(":", "");

                        // Motor map example with AxisToCheck 3: "SH:M$B0100:" reduces to "0100",
                        // reversed "0010", first character skipped gives "010", mapped to [true,
                        // false, true], so index 1 is not ready.
                        var motorsMap = mapData.Reverse().Skip(1).Take(AxisToCheck).Select(i => i == '0').ToList();

                        for (int i = 0; i < motorsMap.Count; i++)
                        {
                            var actuatorRole = GetActuatorRole(i, Settings);

                            // A null role also counts as assigned here, because a null Role is not
                            // equal to ActuatorRole.None.
                            if (actuatorRole?.Role != ActuatorRole.None && !motorsMap[i])
                                NotifyMotorDisconnect(i, actuatorRole?.Role ?? ActuatorRole.None);
                        }
                    }

                }
                catch
                {
                    try
                    {
                        if (port.IsOpen)
                            port.ReadExisting();
                    }
                    catch
                    {
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Re-arms the power flag so the next completed park can power the motors down again.
        /// </summary>
        protected override void BeforeStartingMotion(CompositeGeometryResult geometryResult)
        {
            if (geometryResult == null)
                throw new ArgumentNullException(nameof(geometryResult));

            if (SerialPort == null)
                throw new ArgumentNullException(nameof(SerialPort));

            powered = true;
            Thread.Sleep(5);
        }

        /// <summary>
        /// With park positions known and software park enabled the delay is a fixed 500 ms;
        /// otherwise the configured hardware unpark delay is used.
        /// </summary>
        protected override int GetPostUnparkDelayMS()
        {
            if (parkPositions != null && Settings.UseSoftwarePark)
            {
                return 500;
            }

            return Settings.HardwareUnParkDelayMs;
        }
        protected override int GetParkDurationMS() => Settings.ParkDurationMS;

        /// <summary>
        /// Unpower is retried on every keep-alive but acts only once per park, because it clears
        /// powered; errors go to ProcessCommunicationError instead of propagating.
        /// </summary>
        protected override void KeepAliveInternal(CompositeGeometryResult geometryResult)
        {
            base.KeepAliveInternal(geometryResult);

            try
            {
                Unpower();
            }
            catch (Exception ex)
            {
                ProcessCommunicationError(ex);
            }
        }

        /// <summary>
        /// Polls every 100 ms for up to 8 seconds for the controller to report ParkDone through the
        /// data-received handler; if it never arrives the motors are left powered.
        /// </summary>
        protected override void BeforeStoppingMotion()
        {
            if (Settings.DisableMotorPowerOnIdle)
            {
                var waitPowerDownTimeSeconds = 8;
                var start = DateTime.UtcNow;

                while (SystemStatus != System_Status.ParkDone && (DateTime.UtcNow - start).TotalSeconds < waitPowerDownTimeSeconds)
                {
                    Thread.Sleep(100);
                }

                if (SystemStatus == System_Status.ParkDone)
                {
                    Unpower();
                }
            }
        }

        protected override void UpdateInternal(CompositeGeometryResult geometryResult, TSettings currentSettings)
        {
            // Any motion update marks the controller Online, so a later ParkDone has to come from
            // a fresh controller status line.
            SystemStatus = System_Status.Online;

            base.UpdateInternal(geometryResult, currentSettings);
        }

        /// <summary>
        /// All four conditions must hold: the idle power-off setting, known park positions, the
        /// powered flag and a ParkDone status. The 500 ms waits surround the CMD62V write.
        /// </summary>
        private void Unpower()
        {
            if (Settings.DisableMotorPowerOnIdle)
            {
                if (HasPowerControl && powered && SystemStatus == System_Status.ParkDone)
                {
                    powered = false;
                    Thread.Sleep(500);
                    MotionLogging.Current.Info($"{CompleteName} : Stopping vertical motors");
                    SerialPort.Write("CMD62V");
                    Thread.Sleep(500);

                }
            }
        }

        /// <summary>
        /// Continues only when firmware meets MinimumVersionForEnhancements and CMD60 answers
        /// "SH:OK:". It then disables standby, reads state, sets SafetyState, optionally verifies
        /// actuator readiness, and reads park positions and backtrack values. A
        /// ControllerStateException from the readiness check propagates through ReadFirmwareData
        /// and StartInternal without retry.
        /// </summary>
        private void EnableEnhancements(TelvatraFirmwareData telvatraFirmwareData)
        {
            SerialPort.ReadExisting();

            var fw = telvatraFirmwareData?.Version;
            if (fw != null)
            {
                MotionLogging.Current.Info($"{CompleteName} : Firmware version {fw}");

                if (CheckMinimumVersion(fw, MinimumVersionForEnhancements))
                {

                    if (EnableExtraFeatures())
                    {
                        DisableStandbye();

                        ReadState(out var platformState, out var motorsMap);
                        MotionLogging.Current.Info($"{CompleteName} : Initial controller state : {SystemStatus}");

                        CheckAndThrowBlockingStates(platformState);

                        // read active motors
                        if (!IsAssignationMode && Settings.CheckActuatorsPowerAtStartup)
                        {
                            MotionLogging.Current.Info($"{CompleteName} : Checking active actuators ...");
                            SerialPort.ReadExisting();

                            // When an assigned actuator reports not ready, the motors are powered
                            // on with CMD63 and the state is read again, since readiness is only
                            // reported with power applied.
                            var invalidActuator = GetInvalidActuator(motorsMap);

                            if (invalidActuator >= 0)
                            {
                                MotionLogging.Current.Info($"{CompleteName} : Powering on motors to get connection state");
                                PowerOnMotors();

                                powered = true;
                            }


                            ReadState(out platformState, out motorsMap);

                            MotionLogging.Current.Info($"{CompleteName} : actuators status " + string.Join(", ", motorsMap.Select(i => i == true ? "Ready" : "Not ready")));


                            telvatraFirmwareData.ActiveMotors = string.Join(", ", motorsMap.Select(i => i == true ? "Ready" : "Not ready"));


                            invalidActuator = GetInvalidActuator(motorsMap);

                            if (invalidActuator >= 0)
                            {
                                // The index is reported 1-based, so index 2 appears as "actuator
                                // #3".
                                throw new ControllerStateException($"One of the active actuator is not powered/plugged (actuator #{invalidActuator + 1})");
                            }
                        }
                        else
                        {
                            telvatraFirmwareData.ActiveMotors = "Unchecked";
                            powered = false;
                        }

                        ReadParkPositions(telvatraFirmwareData);
                        ReadBacktrackValues(telvatraFirmwareData);

                        // Forcing ParkDone with powered set lets Unpower power the motors down
                        // immediately when the idle power-off setting is on and park positions
                        // were read.
                        SystemStatus = System_Status.ParkDone;
                        powered = true;
                        Unpower();
                    }
                    else
                    {
                        MotionLogging.Current.Error($"{CompleteName} did not reply to CMD60");
                        return;
                    }
                }
                else
                {
                    MotionLogging.Current.Debug($"{CompleteName} firmware version too low for enhancements, please update the firmware.");
                    SerialPort.ReadExisting();
                }
            }
        }

        /// <summary>
        /// Both E-stop states and forced-offline set SafetyState to EStopped; any other state,
        /// including Unknown, clears it to None.
        /// </summary>
        private void CheckAndThrowBlockingStates(System_Status platformState)
        {
            if (platformState == System_Status.E_stopped_Servos_OFF || platformState == System_Status.E_stopped_Servos_Hold)
            {
                Logging.Current.Warn($"{CompleteName} : E-stop is engaged");
                SafetyState = SafetyState.EStopped;
            }
            else if (platformState == System_Status.Force_OfflineON)
            {
                Logging.Current.Warn($"{CompleteName} : Controller is currently forced offline");
                SafetyState = SafetyState.EStopped;
            }
            else
            {
                SafetyState = SafetyState.None;
            }
        }

        /// <summary>
        /// Tokens after ReverseLegacy are read with the first one skipped and AxisToCheck taken;
        /// "C" becomes 50 and "X" becomes 0, and other tokens must parse as doubles. A reply
        /// without "SH:PPOS" leaves parkPositions null, which disables power control.
        /// </summary>
        private void ReadParkPositions(TelvatraFirmwareData telvatraFirmwareData)
        {
            SerialPort.ReadExisting();
            Thread.Sleep(50);
            SerialPort.Write("CMD70");
            Thread.Sleep(50);
            var message = SerialPort.ReadLine();

            if (message.Contains("SH:PPOS"))
            {
                parkPositions = message.Trim(':').Split(':').ReverseLegacy().Skip(1).Take(AxisToCheck).Select(i => i.Replace("C", "50").Replace("X", "0")).Select(i => double.Parse(i)).ToList();

                MotionLogging.Current.Info($"{CompleteName} : Reported park positions " + string.Join(", ", parkPositions.Select(i => i.ToString() + "%")));
                telvatraFirmwareData.ParkPositions = string.Join(", ", parkPositions.Select(i => i.ToString() + "%"));
            }
        }

        private void DisableStandbye()
        {
            MotionLogging.Current.Info($"{CompleteName} : Disabling standby");

            Thread.Sleep(50);
            SerialPort.ReadExisting();
            SerialPort.Write("CMD66");
            Thread.Sleep(100);
        }

        /// <summary>
        /// The reply is taken with ReadExisting after a 50 ms wait, so it must arrive within that
        /// wait. "SH:BT:" and the trailing ':' are removed before splitting, and each kept field
        /// must parse as an integer.
        /// </summary>
        private void ReadBacktrackValues(TelvatraFirmwareData telvatraFirmwareData)
        {
            Thread.Sleep(50);
            SerialPort.ReadExisting();
            SerialPort.Write("CMD64");
            Thread.Sleep(50);

            var bt = SerialPort.ReadExisting().Trim().TrimEnd(":", StringComparison.Ordinal).Replace("SH:BT:", "").Split(':').ReverseLegacy()
                .Skip(1)
                .Take(AxisToCheck)
                .Select(i => int.Parse(i)).ToList();

            telvatraFirmwareData.BackTrackPositions = string.Join(", ", bt.Select(i => i.ToString()));
            MotionLogging.Current.Info($"{CompleteName} : Backtrack values " + string.Join(", ", bt.Select(i => i.ToString() + "steps")));
        }

        /// <summary>
        /// Returns the index of the first assigned actuator whose map entry is false, or -1 when
        /// all are ready or the map is empty.
        /// </summary>
        private int GetInvalidActuator(List<bool> motorsMap)
        {
            var invalidActuator = -1;

            // search for actuator not ok
            for (int i = 0; i < motorsMap.Count; i++)
            {
                var actuatorRole = GetActuatorRole(i, Settings);

                if (actuatorRole?.Role != ActuatorRole.None && !motorsMap[i])
                {
                    invalidActuator = i;
                    break;
                }
            }

            return invalidActuator;
        }

        private bool EnableExtraFeatures()
        {
            Thread.Sleep(25);
            SerialPort.ReadExisting();
            SerialPort.Write("CMD60"); // Enable enhancements
            Thread.Sleep(50);
            // Succeeds only on an exact "SH:OK:" line; any other line makes EnableEnhancements log
            // and stop.
            return SerialPort.ReadLine() == "SH:OK:";
        }

        private void PowerOnMotors()
        {
            Thread.Sleep(50);
            SerialPort.ReadExisting();
            SerialPort.Write("CMD63");
            Thread.Sleep(100);
        }

        /// <summary>
        /// Example with AxisToCheck 3: "SH:ST2:...$B0100:" gives state field "ST2", so
        /// platformState is (System_Status)2. The text after the last '$' with 'B' removed is
        /// "0100", reversed "0010", first character skipped, giving [true, false, true]. A state
        /// field not starting with "ST" plus digits leaves Unknown.
        /// </summary>
        private void ReadState(out System_Status platformState, out List<bool> motorsMap)
        {
            Thread.Sleep(20);
            SerialPort.ReadExisting();
            SerialPort.Write("CMD65");
            Thread.Sleep(50);
            var state = SerialPort.ReadLine();

            var stateField = state.Split(':')[1];

            var mapData = state.Trim(':').Split('$').Last().Replace("B", "");

            motorsMap = mapData.Reverse().Skip(1).Take(AxisToCheck).Select(i => i == '0').ToList();

            platformState = System_Status.Unknown;

            if (stateField.StartsWith("ST") && int.TryParse(stateField.Substring(2), out var st))
            {
                platformState = (System_Status)(st);
            }
        }

        /// <summary>
        /// A "fix" suffix becomes a third version part: "1.2fix3" gives 1.2 and 3, compared as
        /// "1.2.3"; without the suffix "1.2" becomes "1.2.0". Both parts must parse as numbers.
        /// </summary>
        private static bool CheckMinimumVersion(string fw, string minversion)
        {
            var fwSplit = fw.ToLower().Split(new[] { "fix" }, StringSplitOptions.None);
            var fwbeta = double.Parse(fwSplit.First());
            var fixset = double.Parse(fwSplit.ItemAtIndexOrDefault(1) ?? "0");

            var fwParser = new VersionParser(fwbeta + "." + fixset);
            var minparser = new VersionParser(minversion);

            return VersionParser.Compare(fwParser, minparser) >= 0;
        }
    }
}
