/*
 * Drives a three-axis SMC3 motor controller over a serial port using five-byte frames of the form
 * '[', letter, high byte, low byte, ']'. The constructor opens the port and runs a blocking
 * handshake: version query, servo enable, optional side query and optional read-back of the twelve
 * gain registers. After that, incoming bytes are framed by the DataReceived handler and dispatched
 * by ParsePacket, which updates the shared _feedback, _applied and _desired arrays. ParsePacket
 * also raises ParsedPacketReceived and signals the wait handles that SendAndWaitForPacket polls.
 * Callers stage targets with SetTargetRelative or EnqueueExtraActuator and then send them in one
 * write with WriteTargets; gain changes go out through ApplyPendingSettings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Media.Effects;
using Newtonsoft.Json.Serialization;
using SimHub.Plugins.Motion.Outputs.SMC3_V2;
using TaltaZa.Extensions;
using TaltaZa.Serial;


namespace SimHub.Plugins.Motion.Outputs.SMC3_V2.Core
{
    public class Smc3Controller : IDisposable, ISmc3AxisController
    {
        public void LogExternalEvent(string eventName, string message)
        {
            _serial?.LogExternalEvent(eventName, message);
        }
        /// <summary>
        /// Sends a read request for the motor's letter (motor 0 gives "[rdA]") and waits up to 500
        /// ms for an 'A' packet. It returns the stored RawTarget whether or not that reply arrived
        /// in time. In degraded mode it returns 0 without touching the port.
        /// </summary>
        public int GetActualTarget(int motorIndex)
        {
            if (degradedMode)
            {
                return 0;
            }

            SendAndWaitForPacket("[rd" + (char)('A' + motorIndex) + "]", ((char)('A' + motorIndex)).ToString(), 500);
            return _feedback[motorIndex].RawTarget;
        }

        /// <summary>
        /// Lets ApplyIfChanged write one gain into an array element in place; Smc3MotorSettings is
        /// a struct, so a plain Func would only modify a copy.
        /// </summary>
        private delegate void SettingSetter(ref Smc3MotorSettings settings, ushort value);

        private readonly ISerialPort _serial;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly Thread _readerThread;
        private readonly object _lock = new object();

        private readonly Smc3MotorSettings[] _desired = new Smc3MotorSettings[3]; // settings from plugin properties
        private readonly Smc3MotorSettings[] _applied = new Smc3MotorSettings[3]; // actual settings in SMC3
        /// <summary>
        /// One shared instance per motor, written by SetTargetRelative and ParsePacket and handed
        /// out by reference in FeedbackReceived.
        /// </summary>
        private readonly Smc3MotorFeedback[] _feedback = new Smc3MotorFeedback[3];

        /// <summary>
        /// Holds the bytes of the frame currently being assembled; it is only touched while
        /// _semaphore is held.
        /// </summary>
        private readonly Queue<byte> _readBuffer = new Queue<byte>();

        /// <summary>
        /// Signalled once for every parsed packet of any kind; SendAndWaitForPacket wakes on it and
        /// then checks its own flag.
        /// </summary>
        private readonly AutoResetEvent dataReceived = new AutoResetEvent(false);
        private readonly AutoResetEvent versionReceived = new AutoResetEvent(false);
        private readonly AutoResetEvent sideReceived = new AutoResetEvent(false);

        /// <summary>
        /// Extra target frames keyed by axis letter, sent along with the next WriteTargets and then
        /// cleared.
        /// </summary>
        private Dictionary<char, byte[]> extraActuatorValues = new Dictionary<char, byte[]>();


        public event EventHandler<Smc3FeedbackEventArgs> FeedbackReceived;
        public event EventHandler<Smc3PacketEventArgs> ParsedPacketReceived;

        public int AxisCount => 3;
        public double Version { get; private set; }
        public int Side { get; private set; } = -1;
        public string PortName => _serial.PortName;
        public bool RequestPositionFeedback { get; set; } = false;
        public bool Is12Bits { get; private set; }
        public bool PollSide { get; }
        public bool ReadSettings { get; }

        /// <summary>
        /// Starts true so that DataReceived ignores input while LoadInitialSettings reads the port
        /// directly with ReadExisting.
        /// </summary>
        bool suspendReceive = true;


        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1); // to manage concurrency
        /// <summary>
        /// Any failure during the handshake disposes the port and rethrows, so a constructed
        /// instance has already received a version reply.
        /// </summary>
        public Smc3Controller(string portName ,
                              bool startWithDTR = false,
                              int baudRate = 500_000,
                              bool pollSide = false,
                              bool log = false,
                              Action<string> onLoggingWriteStarted = null,
                              bool readSettings = false)
        {
            for (int i = 0; i < 3; i++) _feedback[i] = new Smc3MotorFeedback();

            var det = SerialPortDescriptionHelper.GetSerialPort(portName);

            PollSide = pollSide;

            ReadSettings = readSettings; 

            var log_slug = "SMC3, starting on " + (det?.CompleteNameWithPidVid ) + string.Format(" ,DTR : {0}", startWithDTR);

            SimHub.Motion.MotionLogging.Current.Info(log_slug);

            // USB vendor ID 0x483 overrides the caller's choice and forces DTR on.
            if(det?.iVID == 0x483)
            {
                log_slug = "SMC3, port " + portName + " STM32 detected, forcing DTR enable.";

                SimHub.Motion.MotionLogging.Current.Info(log_slug);
                startWithDTR = true;
            }   



            _serial = SHSerialPort.CreatePort(portName, baudRate, log)
                                  .WithUsage("Motion Smc3Controller")
                                  .SetConnectPriority(ConnectPriority.Highest);

            if (_serial is LoggingSerialPort d)
            {
                d.LogWriteStarted += (s, e) => onLoggingWriteStarted?.Invoke(e);
            }

            _serial.FreePort();
            _serial.PreventFreeing();

            // RTS is always raised; DTR follows startWithDTR or the override above, and
            // LoadInitialSettings may still turn it on later.
            _serial.RtsEnable = true;
            _serial.DtrEnable = startWithDTR;

            _serial.Open();
            try
            {
                _serial.DiscardInBuffer();
                _serial.DiscardOutBuffer();
                // A threshold of 1 raises DataReceived for every byte that arrives, so frames are
                // assembled without delay.
                _serial.ReceivedBytesThreshold = 1;

                _serial.DataReceived += _serial_DataReceived;
                Thread.Sleep(50);

                LoadInitialSettings();

            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Stages targets for all three axes without sending anything; WriteTargets transmits them.
        /// </summary>
        public void SetTargetsRelative(double[] values)
        {
            for (int i = 0; i < 3; i++)
                SetTargetRelative(i, values.ItemAtIndexOrDefault(i));
        }

        /// <summary>
        /// Only records the converted position and the relative value; nothing is written to the
        /// port here.
        /// </summary>
        public void SetTargetRelative(int axis, double relativeValue)
        {
            ushort pos = ConvertRelativeToPosition(relativeValue);
            _feedback[axis].LastRequestedTarget = pos;
            _feedback[axis].LastRequestedRelativeTarget = relativeValue;
        }

        /// <summary>
        /// Builds all frames first and sends them in a single Write, so the three axis targets and
        /// any queued extras leave together. Extras are sent in dictionary order and cleared after
        /// the write.
        /// </summary>
        public void WriteTargets()
        {
            var commands = new List<byte[]>();
            
            for (int i = 0; i < 3; i++)
            {
                int actual_target = _feedback[i].LastRequestedTarget;

                byte[] tgtCmd = GetTargetCommand(i, (ushort)actual_target);
                commands.Add(tgtCmd);
            }

            foreach (var extraActuatorCommand in extraActuatorValues)
            {
                commands.Add(extraActuatorCommand.Value);
            }

            _serial.Write(commands.SelectMany(b => b).ToArray());
            extraActuatorValues.Clear();
        }

        /// <summary>
        /// The frame uses the given letter directly, with no range check. Dictionary.Add throws on
        /// a second call for the same letter before WriteTargets clears the queue.
        /// </summary>
        public void EnqueueExtraActuator(char axisLetter, double relativeValue)
        {
            ushort pos = ConvertRelativeToPosition(relativeValue);
            byte[] tgtCmd = GetTargetCommand(axisLetter, pos);
            extraActuatorValues.Add(axisLetter, tgtCmd);
        }

        /// <summary>
        /// Clamps the input to [-1, 1] and maps it linearly around the center. In 10-bit mode
        /// maxPos is 1023 and center 511, so 0.5 gives 511 + 255 = 766 and -1 gives 0, while +1
        /// gives 1022 rather than 1023. In 12-bit mode center is 2047.
        /// </summary>
        public ushort ConvertRelativeToPosition(double relativeValue) {

            relativeValue = Math.Max(-1, Math.Min(+1, relativeValue));
            var maxPos = Is12Bits ? 0x0FFF : 0x03FF;
            var center = maxPos / 2;

            return (ushort)((center + (int)(relativeValue * center)).Clamp(0, maxPos));
        }

        public Smc3MotorSettings GetSettings(int motor) => _desired[motor];

        public Smc3MotorFeedback GetMotorFeedback(int motor) => _feedback[motor];

        public double GetFeedback(int axis)
        {
            return GetMotorFeedback(axis).SmoothedPosition;
        }

        /// <summary>
        /// Only records the desired gains; ApplyPendingSettings sends whatever differs from
        /// _applied.
        /// </summary>
        public void SetSettings(int motor, Smc3MotorSettings settings)
        {
            if (motor < 0 || motor > 2) throw new ArgumentOutOfRangeException(nameof(motor));
            _desired[motor] = settings;
        }

        /// <summary>
        /// Axis index 0 to 2 becomes letter A to C. For example, axis 0 at position 766 (0x02FE)
        /// produces 5B 41 02 FE 5D.
        /// </summary>
        private static byte[] GetTargetCommand(int axis, ushort position)
        {
            if (axis < 0 || axis > 2) throw new ArgumentOutOfRangeException(nameof(axis));

            char axisLetter = (char)('A' + axis); // 'A', 'B', or 'C'
            byte high = (byte)(position >> 8);
            byte low = (byte)(position & 0xFF);
            return new byte[] { 0x5B, (byte)axisLetter, high, low, 0x5D };
        }

        private static byte[] GetTargetCommand(char axisLetter, ushort position)
        {
            byte high = (byte)(position >> 8);
            byte low = (byte)(position & 0xFF);
            return new byte[] { 0x5B, (byte)axisLetter, high, low, 0x5D };
        }

        /// <summary>
        /// The same struct value is copied into all three motors.
        /// </summary>
        public void SetAllSettings(Smc3MotorSettings settings)
        {
            for (int i = 0; i < 3; i++)
                _desired[i] = settings;
        }

        /// <summary>
        /// Each gain has three consecutive command letters, one per motor: Kp uses D/E/F, Ki G/H/I,
        /// Kd J/K/L and Ks M/N/O. ParsePacket decodes replies with the same layout.
        /// </summary>
        public void ApplyPendingSettings()
        {
            if (degradedMode)
            {
                return;
            }

            // PID gains: Kp, Ki, Kd, Ks
            ApplyIfChanged('D', s => s.Kp, (ref Smc3MotorSettings s, ushort v) => s.Kp = v); // Kp
            ApplyIfChanged('G', s => s.Ki, (ref Smc3MotorSettings s, ushort v) => s.Ki = v); // PID Ki
            ApplyIfChanged('J', s => s.Kd, (ref Smc3MotorSettings s, ushort v) => s.Kd = v); // PID Kd
            ApplyIfChanged('M', s => s.Ks, (ref Smc3MotorSettings s, ushort v) => s.Ks = v); // PID Ks
        }

        public void Apply()
        {
            ApplyPendingSettings();
        }

        /// <summary>
        /// Writes a gain only for motors whose desired value differs from the applied one. It
        /// records the new value in _applied right after the write, without waiting for a reply.
        /// With 'G' and motor 1 the command letter is 'H', and the value 300 goes out as 5B 48 01
        /// 2C 5D.
        /// </summary>
        private void ApplyIfChanged(char baseCmd, Func<Smc3MotorSettings, ushort> selector, SettingSetter setter)
        {
            if (degradedMode)
            {
                return;
            }

            for (int motorIdx = 0; motorIdx < 3; motorIdx++)
            {
                ushort newValue = selector(_desired[motorIdx]);

                if (newValue != selector(_applied[motorIdx]))
                {
                    byte high = (byte)(newValue >> 8);
                    byte low = (byte)(newValue & 0xFF);

                    char cmd = (char)(baseCmd + motorIdx); // one letter per motor

                    _serial.Write(new byte[] { 0x5B, (byte)cmd, high, low, 0x5D }); // "[cH L]"

                    _serial.BaseStreamFlush();
                    setter(ref _applied[motorIdx], newValue);

                    // Each changed value costs 50 ms, so changing all twelve gains blocks for
                    // about 600 ms.
                    Thread.Sleep(50); // let SMC3 apply before next command
                }
            }
        }

        /// <summary>
        /// Once set, GetActualTarget returns 0 and ApplyPendingSettings does nothing. Target writes
        /// still work.
        /// </summary>
        private bool degradedMode;


        /// <summary>
        /// Runs on the constructor's thread and blocks. There is a 2 s initial wait, then up to two
        /// version passes of about 5 s each. With PollSide, a side query waits up to 500 ms. With
        /// ReadSettings, register reads wait up to 500 ms each, with one retry.
        /// </summary>
        private void LoadInitialSettings()
        {
            const int responseDelayMs = 250; // delay after sending

            int attemptIntervalMs = 500;
            int responseTimeoutMs = 5000;

            // 5000 / 500 gives 10 attempts per pass; each attempt waits 250 ms for a reply and
            // then sleeps another 250 ms.
            int MaxAttemptsInternal = (int)(responseTimeoutMs / (double)attemptIntervalMs);

            suspendReceive = true;

            Thread.Sleep(2000);

            string buffer = "";

            try
            {
                // Step 1: Wait for version packet
                bool success = false;

                buffer = "";
                _serial.ReadExisting();
                _serial.DiscardInBuffer();
                _serial.DiscardOutBuffer();

                for (int i = 0; i < MaxAttemptsInternal; i++)
                {
                    _serial.Write("[ver]");

                    Thread.Sleep(responseDelayMs);

                    // Replies accumulate across attempts, so a version frame split between two
                    // reads can still be found.
                    buffer += _serial.ReadExisting(); // consume all available data
                    if (ParseVersion(buffer))
                    {
                        success = true;
                        break;
                    }

                    Thread.Sleep(attemptIntervalMs - responseDelayMs);
                }

                buffer = "";

                // When the first pass fails and DTR was off, the port is reopened with DTR on and
                // the whole pass runs once more. If DTR was already on, the TimeoutException
                // follows immediately.
                if (!success)
                {
                    if (!_serial.DtrEnable)
                    {
                        _serial.Close();
                        _serial.DtrEnable = true;
                        _serial.Open();

                        SimHub.Motion.MotionLogging.Current.Info("SMC3 on port " + _serial.PortName + " did not reply, force enabling DTR and trying again");

                        _serial.ReadExisting();
                        _serial.DiscardInBuffer();
                        _serial.DiscardOutBuffer();

                        for (int i = 0; i < MaxAttemptsInternal; i++)
                        {
                            _serial.Write("[ver]");

                            Thread.Sleep(responseDelayMs);

                            buffer += _serial.ReadExisting(); // consume all available data
                            if (ParseVersion(buffer))
                            {
                                success = true;
                                break;
                            }

                            Thread.Sleep(attemptIntervalMs - responseDelayMs);
                        }
                    }

                    if(!success)
                    {
                        throw new TimeoutException("SMC3 initialization timed out : no version received.");
                    }
                    
                }
            }
            finally
            {
                // Re-enables the event-driven reader even when the handshake throws.
                suspendReceive = false;
            }

            _serial.Write("[ena]"); // enable servos

            Thread.Sleep(100);
            _serial.ReadExisting();

            if (PollSide)
            {
                // The reply is handled by ParsePacket, which sets Side and signals sideReceived.
                // If nothing arrives within 500 ms, Side stays -1 and is logged as Unknown.
                _serial.Write("[v6d][v6D]");
                sideReceived.WaitOne(500);

                string side_str = "Unknown";

                switch(Side)
                {
                    case 0: 
                        side_str = "Left";
                        break;
                    case 1:
                        side_str = "Right";
                        break;
                    default:
                        break;
                }
                    
                var log_slug = "SMC3 on port " + _serial.PortName + " is identified as " + side_str;

                SimHub.Motion.MotionLogging.Current.Info(log_slug);


            }

            if (ReadSettings)
            {
                // Reads all twelve gain registers plus the three axis targets. ParsePacket copies
                // each gain into both _applied and _desired, so a later ApplyPendingSettings
                // resends nothing until SetSettings changes a value.
                string[] initCmds = new[] { "rdA", "rdB", "rdC", "rdD", "rdE", "rdF", "rdG", "rdH", "rdI", "rdJ", "rdK", "rdL", "rdM", "rdN", "rdO" };

                foreach (var initCmd in initCmds)
                {
                    // The expected reply letter is the register letter, so "rdH" waits for an 'H'
                    // packet. Each register gets two tries, and the first register that fails both
                    // puts the controller in degraded mode and ends the loop.
                    if (!SendAndWaitForPacket("[" + initCmd + "]", initCmd.Last().ToString()))
                    {
                        if (!SendAndWaitForPacket("[" + initCmd + "]", initCmd.Last().ToString()))
                        {
                            SimHub.Motion.MotionLogging.Current.Error(
                                $"SMC3 initialization timed out. No response received for [{initCmd}], starting in downgraded mode (Motion commands only, any PID settings changes won't be applied)");

                            degradedMode = true;

                            break;
                        }
                    }
                }
            }
            else
            {
                // Without a settings read-back, _applied holds no values read from the device, so
                // gain writes are disabled entirely.
                degradedMode = true;
            }

            
        }
        /// <summary>
        /// Looks for the first "[v" and treats the next two characters as the high and low bytes of
        /// the version times 100. For example, 0x01 and 0x2C give 300, which becomes 3.00. The
        /// 12-bit flag is set only when the text after that frame is exactly "4]".
        /// </summary>
        private bool ParseVersion(string data)
        {
            if (data.IndexOf("[v") >= 0)
            {
                var substr = data.Substring(data.IndexOf("[v"));


                if (substr.StartsWith("[v") && substr.Length >= 5 && substr[4] == ']')
                {
                    ushort vv = (ushort)((substr[2] << 8) | (substr[3]));
                    Version = vv / 100.0;
                    Is12Bits = substr.Length >= 7 && substr.Substring(5) == "4]";

                    SimHub.Motion.MotionLogging.Current.Info($"SMC3 on port {_serial.PortName}, version {Version:0.00}, resolution {(Is12Bits ? 12 : 10)} bits");

                    foreach (var motor in _feedback)
                        motor.Resolution = Is12Bits ? 12 : 10;

                    return true;
                }
            }
            return false;
        }

        public void DisableContinuousPositionFeedback()
        {
            SendRaw("[mo0]");
            Thread.Sleep(25);
        }

        /// <summary>
        /// Accepts only five-character frames such as "[mo0]" and throws otherwise.
        /// </summary>
        public void SendRaw(string packet)
        {
            if (packet.Length != 5 || packet[0] != '[' || packet[4] != ']')
                throw new ArgumentException("Invalid packet format.");
            _serial.Write(packet);
        }

        /// <summary>
        /// Being async void, overlapping invocations are serialized by _semaphore rather than by
        /// the caller. All exceptions are swallowed so that a read error cannot escape into the
        /// serial event.
        /// </summary>
        private async void _serial_DataReceived(object sender, SHSerialDataReceivedEventArgs e)
        {
            if (suspendReceive)
            {
                return;
            }

            await _semaphore.WaitAsync();
            try
            {
                int bytesToRead = 0;
                while (_serial.IsOpen && (bytesToRead = _serial.BytesToRead) > 0)
                {
                    byte[] buffer = new byte[bytesToRead];
                    int bytesRead = await _serial.ReadAsync(buffer, 0, bytesToRead);

                    for (int i = 0; i < bytesRead; i++)
                    {
                        _readBuffer.Enqueue(buffer[i]);

                        // Drops leading bytes until the buffer starts with '[', which
                        // resynchronizes after noise or a partial frame.
                        while (_readBuffer.Count > 0 && _readBuffer.First() != 0x5B)
                        {
                            _readBuffer.Dequeue();
                        }

                        // A frame is complete at exactly five bytes ending in ']'. Five bytes
                        // without that ending are discarded whole, and the search for the next '['
                        // starts over.
                        if (_readBuffer.Count == 5 && _readBuffer.Last() == 0x5D)
                        {
                            ParsePacket(_readBuffer.ToArray());
                            _readBuffer.Clear();
                        }
                        else if (_readBuffer.Count >= 5)
                        {
                            _readBuffer.Clear();
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Runs on the reader path while _semaphore is held, so event handlers and the wait-handle
        /// signals fire from there. The 16-bit value is packet[2] * 256 + packet[3].
        /// </summary>
        private void ParsePacket(byte[] packet)
        {
            char subCmd = (char)packet[1];
            ushort value = (ushort)((packet[2] << 8) | packet[3]);

            var now = DateTime.UtcNow;

            // Position updates
            if ("ABC".Contains(subCmd))
            {
                int motor = subCmd - 'A';

                int scaling = Is12Bits ? 16 : 4;

                // A moving average with weight 3/4 on the old value. In 10-bit mode with an old
                // value of 400 and a position byte of 120, the new sample is 480 and the result is
                // (1200 + 480) / 4 = 420.
                _feedback[motor].SmoothedPosition = (_feedback[motor].SmoothedPosition * 3 + (packet[2] * scaling)) / 4;
                _feedback[motor].RawPosition = packet[2] * 4;
                _feedback[motor].RawTarget = packet[3] * scaling;

                _feedback[motor].Timestamp = now;

                ParsedPacketReceived?.Invoke(this, new Smc3PacketEventArgs(subCmd.ToString(), value, packet));
                // Motor numbers in this event are 1-based.
                FeedbackReceived?.Invoke(this, new Smc3FeedbackEventArgs(motor + 1, _feedback[motor]));
                dataReceived.Set();
            }
            // Side
            else if ("v".Contains(subCmd) && packet[2] == 0 && packet[3] is 0x31 or 0x32)
            {
                Side = packet[3] - 0x31;

                ParsedPacketReceived?.Invoke(this, new Smc3PacketEventArgs(subCmd.ToString(), value, packet));

                sideReceived.Set();
                dataReceived.Set();
            }
            // Version
            else if ("v".Contains(subCmd))
            {
                Version = value / 100.0;

                ParsedPacketReceived?.Invoke(this, new Smc3PacketEventArgs(subCmd.ToString(), value, packet));

                versionReceived.Set();
                dataReceived.Set();
            }
            // PID settings
            else if ("DEFGHIJKLMNO".Contains(subCmd))
            {
                // Maps the twelve letters onto motors 0, 1, 2 in rotation; for example, 'K' gives
                // (75 - 68) % 3 = 1.
                int motor = (subCmd - 'D') % 3;

                ref var s = ref _applied[motor];
                ref var s2 = ref _desired[motor];

                switch (subCmd)
                {
                    case 'D' or 'E' or 'F': s.Kp = s2.Kp = value; break;
                    case 'G' or 'H' or 'I': s.Ki = s2.Ki = value; break;
                    case 'J' or 'K' or 'L': s.Kd = s2.Kd = value; break;
                    case 'M' or 'N' or 'O': s.Ks = s2.Ks = value; break;
                    default: break;
                }

                ParsedPacketReceived?.Invoke(this, new Smc3PacketEventArgs(subCmd.ToString(), value, packet));

                dataReceived.Set();
            }
        }

        /// <summary>
        /// Subscribes a local handler before writing, so a fast reply cannot be missed. It then
        /// waits in 50 ms slices, giving 10 slices for the default 500 ms and at least 1. Unrelated
        /// packets also wake the wait, but they do not end it. ParsePacket raises
        /// ParsedPacketReceived before setting dataReceived, so the flag is already set when the
        /// matching wake-up happens.
        /// </summary>
        private bool SendAndWaitForPacket(string writeCmd, string expectedCmd, int timeoutMs = 500)
        {
            bool received = false;

            int periodTimeoutMs = 50;
            int maxRetrys = Math.Max(1, (int)(timeoutMs / (double)periodTimeoutMs));

            void handler(object sender, Smc3PacketEventArgs e)
            {
                if (e.Command == expectedCmd)
                    received = true;
            }

            // subscribe to ParsedPacketReceived
            ParsedPacketReceived += handler;

            _serial.Write(writeCmd);

            try
            {
                for (int i = 0; i < maxRetrys; i++)
                {
                    if (dataReceived.WaitOne(periodTimeoutMs))
                    {
                        if (received)
                            return true;
                    }

                }

                return false; // timed out
            }
            finally
            {
                ParsedPacketReceived -= handler; // always unsubscribe
            }
        }
        /// <summary>
        /// Flushes and discards buffers only while the port is open, then closes it and ends any
        /// logging session. Errors are ignored, so this also serves as cleanup after a failed
        /// constructor.
        /// </summary>
        public void Dispose()
        {
            // allow thread to exit
            _cancellation?.Cancel();
            _readerThread?.Join();

            try
            {
                if (_serial?.IsOpen ?? false)
                {
                    _serial?.BaseStreamFlush();
                    _serial?.DiscardOutBuffer();
                    _serial?.DiscardInBuffer();
                }
                _serial?.Close();
                _serial?.TerminateLoggingSession();
            }
            catch
            {
            } // ignore exceptions if port already closed
        }

        public void KeepAlive()
        {
            // Writes zero bytes, which sends no frame to the controller.
            _serial.Write(new byte[] { }, 0, 0);
        }
    }

    public class Smc3FeedbackEventArgs : EventArgs
    {
        public int Motor { get; }
        public Smc3MotorFeedback Feedback { get; }
        public Smc3FeedbackEventArgs(int motor, Smc3MotorFeedback feedback)
        {
            Motor = motor;
            Feedback = feedback;
        }
    }

    public class Smc3ConfigurationEventArgs : EventArgs
    {
        public Smc3ConfigurationEventArgs(int motor, char code, double value)
        {
            Motor = motor;
            Code = code;
            Value = value;
        }

        public int Motor { get; }
        public char Code { get; }
        public double Value { get; }
    }

    /// <summary>
    /// Mutable and shared by reference: readers of FeedbackReceived see later updates to the same
    /// object. Resolution is 10 or 12 and is set from the version reply.
    /// </summary>
    public class Smc3MotorFeedback
    {
        public DateTime Timestamp;
        public double SmoothedPosition;
        public int RawPosition;
        public int RawTarget;
        public int LastRequestedTarget;
        public double LastRequestedRelativeTarget;

        public int Resolution;
    }

    /// <summary>
    /// A value type, so the controller's arrays hold independent copies; changing one motor's entry
    /// never affects another.
    /// </summary>
    public struct Smc3MotorSettings
    {
        public ushort Kp;      // proportional gain
        public ushort Ki;      // integral gain
        public ushort Kd;      // derivative gain
        public ushort Ks;      // velocity gain

        public bool Equals(Smc3MotorSettings other) =>
            Kp == other.Kp &&
            Ki == other.Ki &&
            Kd == other.Kd &&
            Ks == other.Ks;
    }

}
