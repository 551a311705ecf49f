/*
 * Finds a steering-wheel base whose controller HID interface reports heartbeats naming an attached
 * wheel, then drives that wheel's LEDs by writing 64-byte reports to the base's separate vendor
 * command interface. Static helpers enumerate both interfaces, wait for a matching heartbeat and
 * pair the command interface to the controller by serial number before the private constructor
 * opens it. While a driver lives, a background task keeps reading heartbeats, updating encoder
 * positions and dropping IsConnected when the wheel changes or heartbeats stop. SendLeds hands
 * each frame to a single background refresh that re-sends the control command and then the packed
 * colour packets. A separate listener polls for bases on its own thread and keeps one heartbeat
 * reader per controller device path to report which wheels are attached.
 */
using LanleLio.Base;
using LanleLio.HIDWrapper;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using HidSharp;
using Newtonsoft.Json.Linq;
using static SimHub.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LanleLio
{
    /// <summary>
    /// Simagic Zeus/F1Sim/Alpha base driver.
    /// Drives the LEDs of a wheel attached to the base through the base's native HID command interface,
    /// while the base controller interface provides the wheel heartbeat.
    /// </summary>
    public class SimagicBaseWheelDriver : DriverBase, ILedButtonsDriver, ISimagicEncoders
    {
        internal const int SimagicVid = 0x3670;
        /// <summary>
        /// Every lookup walks these product IDs in this order, so GetDevice returns a driver on the
        /// first listed base that has a matching wheel.
        /// </summary>
        internal static IReadOnlyList<int> BasePids { get; } =
        [
            0x0500,
            0x0501,
            0x0502
        ];
        private const byte FixedHeader = 0x80;
        private const byte ControllerSimHub = 0x40;
        private const byte ForwardWheelCanFd = 0x10;
        private const byte CommandControl = 0x08;
        private const byte CommandLight1 = 0x04;
        /// <summary>
        /// 41 LEDs at three 4-bit channels each take 123 nibbles, which is 62 bytes; after the two
        /// header bytes this fills the 64-byte report exactly.
        /// </summary>
        private const int LedsPerPacket = 41;
        private const int BaseUsagePage = 0xFF00;
        private const int BaseUsage = 0x0001;
        private const int DefaultHeartbeatTimeoutMs = 5000;
        private const int UsbFrameIntervalMs = 5;

        private readonly IPhysicalMapper mapper;
        private readonly int targetPid;
        private readonly int totalLedCount;
        /// <summary>
        /// Obtained per command device rather than per driver, so all writers given the same lock
        /// for that device serialise their reports.
        /// </summary>
        private readonly object writeLock;
        /// <summary>
        /// Reused for every outgoing report; PrepareReport zeroes it before each use, so no bytes
        /// carry over from the previous packet.
        /// </summary>
        private readonly byte[] reportBuffer = new byte[64];
        /// <summary>
        /// One slot per encoder, with -1 meaning no valid position; entries are filled from
        /// heartbeat data by UpdateEncoderPositions.
        /// </summary>
        private readonly List<int> encodersPositions = [-1, -1, -1, -1];
        private IHIDStreamWrapper hidStream;
        private CancellationTokenSource heartbeatMonitorCancellation;
        private Task heartbeatMonitorTask;
        private Task refreshTask;

        public int AbsoluteEncodersLightsOffset { get; set; }
        public bool UseAbsoluteEncodersLights { get; set; }

        public IPhysicalMapper GetPhysicalMapper() => this.mapper;
        /// <summary>
        /// The spread builds a new array, so callers get a snapshot that later heartbeats do not
        /// alter.
        /// </summary>
        public int[] GetEncodersPositions() => [.. encodersPositions];

        private SimagicBaseWheelDriver(HidDevice commandDevice, HidDevice controllerDevice, IPhysicalMapper mapper, int targetPid, int totalLedCount, SimagicBaseHeartbeat heartbeat, int heartbeatTimeoutMs)
        {
            // When the command interface cannot be opened, the object is left with IsConnected
            // false and no monitor, and GetDevice disposes it.
            if (!commandDevice.TryOpenWrapper(out this.hidStream))
            {
                this.IsConnected = false;
                return;
            }

            this.hidStream.ReadTimeout = 100;
            this.hidStream.WriteTimeout = 100;
            this.mapper = mapper;
            this.targetPid = targetPid;
            this.totalLedCount = totalLedCount;
            this.writeLock = SimagicBaseHidWriteLock.GetLock(commandDevice);
            // A zero UUID in the heartbeat falls back to the HID serial; otherwise the UUID is
            // shown as 16 hex digits, for example 1 becomes 0000000000000001.
            this.SerialNumber = heartbeat.Uuid == 0
                ? SerialNumbersStore.GetSerialNumberSafe(commandDevice)
                : heartbeat.Uuid.ToString("X16");
            this.FirmwareVersion = heartbeat.Version.ToString("X4");
            // The monitor is started before control is taken, so a wheel that is detached right
            // away is already being watched for.
            this.StartHeartbeatMonitor(controllerDevice, heartbeatTimeoutMs);
            this.TakeControl();
        }

        /// <summary>
        /// Each controller candidate may block for up to heartbeatTimeoutMs while waiting for a
        /// heartbeat naming pid, so the search time grows with the number of candidates. Returns
        /// the first driver that connects, or null when none does.
        /// </summary>
        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, int pid, int totalLedCount, int heartbeatTimeoutMs = DefaultHeartbeatTimeoutMs)
        {
            foreach (var basePid in BasePids)
            {
                foreach (var controllerDevice in GetBaseControllerHidCandidates(basePid))
                {
                    SimagicBaseHeartbeat heartbeat;
                    if (!TryWaitForHeartbeat(controllerDevice, pid, heartbeatTimeoutMs, out heartbeat))
                    {
                        continue;
                    }

                    var controllerSerialNumber = SerialNumbersStore.GetSerialNumberSafe(controllerDevice);
                    // The command interface is paired with this controller by serial number, so
                    // with two bases the LEDs go to the base that reported the wheel.
                    var commandDevice = GetBaseCommandHidCandidate(basePid, controllerSerialNumber);
                    if (commandDevice == null)
                    {
                        Current.Debug($"Simagic base command interface not found for base PID {basePid:X4}, controller serial {controllerSerialNumber ?? "missing"}");
                        continue;
                    }

                    try
                    {
                        var driver = new SimagicBaseWheelDriver(commandDevice, controllerDevice, mapper, pid, totalLedCount, heartbeat, heartbeatTimeoutMs);
                        if (driver.IsConnected)
                        {
                            return driver;
                        }

                        // A driver that failed to open its stream still owns the monitor
                        // cancellation source, if one was made, so it is disposed before the next
                        // candidate is tried.
                        driver.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Current.Error("Could not open Simagic base wheel driver");
                        Current.Error(ex.ToString());
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Materialised with ToList so the lazy scan below runs once, with duplicates of the same
        /// wheel PID on different bases collapsed.
        /// </summary>
        public static IEnumerable<int> GetConnectedZeusWheelPids(int heartbeatTimeoutMs = DefaultHeartbeatTimeoutMs)
            => GetConnectedZeusWheels(heartbeatTimeoutMs).Select(i => i.WheelPid).Distinct().ToList();

        /// <summary>
        /// An iterator: nothing is read until the caller enumerates, and each candidate then blocks
        /// for up to the timeout. A null expected PID accepts any heartbeat, and only PIDs
        /// recognised as wheels behind a base are yielded.
        /// </summary>
        public static IEnumerable<SimagicBaseWheelConnection> GetConnectedZeusWheels(int heartbeatTimeoutMs = DefaultHeartbeatTimeoutMs)
        {
            var foundConnections = new HashSet<string>();
            foreach (var basePid in BasePids)
            {
                foreach (var controllerDevice in GetBaseControllerHidCandidates(basePid))
                {
                    SimagicBaseHeartbeat heartbeat;
                    if (!TryWaitForHeartbeat(controllerDevice, null, heartbeatTimeoutMs, out heartbeat)
                        || !SimagicUsbIds.IsBaseThroughWheelProductId(heartbeat.Pid))
                    {
                        continue;
                    }

                    // Keyed on base and wheel PID together, so two controller interfaces of one
                    // base reporting the same wheel, e.g. 0500:xxxx, yield one connection.
                    var key = $"{basePid:X4}:{heartbeat.Pid:X4}";
                    if (foundConnections.Add(key))
                    {
                        yield return new SimagicBaseWheelConnection(basePid, heartbeat.Pid);
                    }
                }
            }
        }

        /// <summary>
        /// Matches any HID interface with the vendor ID and a base PID, whatever its usage page.
        /// </summary>
        public static bool IsBaseConnected() => BasePids.Any(basePid => DeviceList.Local.GetHidDevices(SimagicVid, basePid).Any());

        /// <summary>
        /// Controller candidates are every interface of the base except the vendor usage page/usage
        /// pair that GetBaseCommandHidCandidates keeps.
        /// </summary>
        internal static IEnumerable<HidDevice> GetBaseControllerHidCandidates(int basePid)
            => DeviceList.Local.GetHidDevices(SimagicVid, basePid)
                .Where(i => !i.IsMatching(BaseUsagePage, BaseUsage))
                .ToList();

        /// <summary>
        /// Sorted by device path so callers see the command interfaces in a stable order between
        /// enumerations.
        /// </summary>
        internal static IEnumerable<HidDevice> GetBaseCommandHidCandidates()
            => BasePids
                .SelectMany(basePid => DeviceList.Local.GetHidDevices(SimagicVid, basePid))
                .Where(i => i.IsMatching(BaseUsagePage, BaseUsage))
                .OrderBy(i => i.DevicePath)
                .ToList();

        /// <summary>
        /// Matches the native command interface to its controller interface by serial number,
        /// so the right base is used when more than one base is connected.
        /// </summary>
        private static HidDevice GetBaseCommandHidCandidate(int basePid, string controllerSerialNumber)
        {
            var commandCandidates = DeviceList.Local.GetHidDevices(SimagicVid, basePid)
                .Where(i => i.IsMatching(BaseUsagePage, BaseUsage))
                .ToList();

            // When the controller has a serial, a command interface with a different serial is
            // rejected instead of guessed at.
            if (!string.IsNullOrWhiteSpace(controllerSerialNumber))
            {
                var matchingCandidate = commandCandidates.FirstOrDefault(i =>
                    string.Equals(SerialNumbersStore.GetSerialNumberSafe(i), controllerSerialNumber, StringComparison.OrdinalIgnoreCase));
                if (matchingCandidate != null)
                {
                    return matchingCandidate;
                }

                Current.Debug($"Simagic base command interface serial mismatch for base PID {basePid:X4}, controller serial {controllerSerialNumber}");
                return null;
            }

            // Without a serial, pairing is only done when exactly one command interface exists,
            // since with two or more there is no way to tell which base is which.
            return commandCandidates.Count == 1 ? commandCandidates[0] : null;
        }

        /// <summary>
        /// Opens its own short-lived stream and reads until a parsable heartbeat arrives whose PID
        /// equals expectedPid, or any PID when expectedPid is null. The deadline is checked only
        /// between reads, so with the 1000 ms read timeout the wait can overrun by about one
        /// second.
        /// </summary>
        private static bool TryWaitForHeartbeat(HidDevice device, int? expectedPid, int timeoutMs, out SimagicBaseHeartbeat heartbeat)
        {
            heartbeat = null;
            IHIDStreamWrapper stream = null;
            try
            {
                if (!device.TryOpenWrapper(out stream))
                {
                    return false;
                }

                stream.ReadTimeout = 1000;
                var endTime = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                while (DateTime.UtcNow < endTime)
                {
                    try
                    {
                        // Reports that fail to parse or carry another PID are skipped and reading
                        // continues until the deadline.
                        if (SimagicBaseHeartbeatParser.TryParse(stream.Read(), out var parsedHeartbeat)
                            && (!expectedPid.HasValue || parsedHeartbeat.Pid == expectedPid.Value))
                        {
                            heartbeat = parsedHeartbeat;
                            return true;
                        }
                    }
                    catch (TimeoutException)
                    {
                        // No heartbeat within the read timeout.
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure other than a read timeout, such as the device vanishing, ends the
                // wait with false rather than throwing to the caller.
                Current.Debug($"Simagic base heartbeat wait failed : {ex.Message}");
            }
            finally
            {
                // The probe stream is always released here, so the monitor and the constructor can
                // open the same device afterwards.
                stream?.Close();
                stream?.Dispose();
            }

            return false;
        }

        private void StartHeartbeatMonitor(HidDevice controllerDevice, int heartbeatTimeoutMs)
        {
            this.heartbeatMonitorCancellation = new CancellationTokenSource();
            var cancellationToken = this.heartbeatMonitorCancellation.Token;
            // The token is passed to the task and captured by the loop, so Dispose can stop the
            // monitor through this source.
            this.heartbeatMonitorTask = Task.Run(() => this.MonitorHeartbeat(controllerDevice, heartbeatTimeoutMs, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Runs on a pool thread for the driver's lifetime, and it is the only place besides
        /// SendLeds failures and Dispose that turns IsConnected off. A heartbeat naming another
        /// wheel or none within heartbeatTimeoutMs both mark the driver disconnected; once
        /// IsConnected is false the loop exits.
        /// </summary>
        private void MonitorHeartbeat(HidDevice controllerDevice, int heartbeatTimeoutMs, CancellationToken cancellationToken)
        {
            IHIDStreamWrapper stream = null;
            try
            {
                if (!controllerDevice.TryOpenWrapper(out stream))
                {
                    Current.Debug("Simagic base heartbeat monitor could not open controller interface");
                    return;
                }

                stream.ReadTimeout = 1000;
                var lastHeartbeatTime = DateTime.UtcNow;
                while (!cancellationToken.IsCancellationRequested && this.IsConnected)
                {
                    try
                    {
                        if (SimagicBaseHeartbeatParser.TryParse(stream.Read(), out var heartbeat))
                        {
                            // A different PID means a different wheel now answers through the
                            // base, so this driver must stop rather than drive its LEDs.
                            if (heartbeat.Pid != this.targetPid)
                            {
                                Current.Debug($"Simagic base wheel detached or changed. Expected PID 0x{this.targetPid:X4}, heartbeat PID 0x{heartbeat.Pid:X4}");
                                this.IsConnected = false;
                                return;
                            }

                            lastHeartbeatTime = DateTime.UtcNow;
                            this.UpdateEncoderPositions(heartbeat);
                        }
                    }
                    catch (TimeoutException)
                    {
                        // No heartbeat within the read timeout.
                    }

                    // Checked after every read, including timed-out ones; with the default 5000 ms
                    // and 1000 ms reads, about five silent reads in a row disconnect the driver.
                    if (!cancellationToken.IsCancellationRequested && DateTime.UtcNow.Subtract(lastHeartbeatTime).TotalMilliseconds > heartbeatTimeoutMs)
                    {
                        Current.Debug($"Simagic base wheel heartbeat timed out. Expected PID 0x{this.targetPid:X4}, timeout {heartbeatTimeoutMs}ms");
                        this.IsConnected = false;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions raised while Dispose is cancelling are expected and do not count as a
                // lost connection.
                if (!cancellationToken.IsCancellationRequested)
                {
                    Current.Debug($"Simagic base heartbeat monitor stopped : {ex.Message}");
                    this.IsConnected = false;
                }
            }
            finally
            {
                stream?.Close();
                stream?.Dispose();
            }
        }

        /// <summary>
        /// Starts true so the first SendLeds call always sends a frame, even if the comparer sees
        /// no state change.
        /// </summary>
        private bool settingsChanged = true;

        public void SettingsChanged() => this.settingsChanged = true;

        private void UpdateEncoderPositions(SimagicBaseHeartbeat heartbeat) => this.UpdateEncoderPositions(heartbeat?.EncoderInfo);

        /// <summary>
        /// Copies at most as many entries as both the slot list and the heartbeat data hold; extra
        /// heartbeat bytes are ignored.
        /// </summary>
        private void UpdateEncoderPositions(byte[] encoderInfo)
        {
            if (encoderInfo == null)
            {
                return;
            }

            var maximumEncoders = Math.Min(this.encodersPositions.Count, encoderInfo.Length);
            for (var i = 0; i < maximumEncoders; i++)
            {
                var encoderPosition = encoderInfo[i];
                // Bit 7 set marks the encoder as having no position (-1); otherwise the low nibble
                // is the position, e.g. 0x05 gives 5 and 0x85 gives -1.
                var newPosition = (encoderPosition & 0x80) == 0 ? encoderPosition & 0x0F : -1;
                if (this.encodersPositions[i] != newPosition)
                {
                    this.encodersPositions[i] = newPosition;
                    // A moved encoder forces the next SendLeds to repaint even when the LED state
                    // itself is unchanged, since absolute encoder lights depend on these
                    // positions.
                    SettingsChanged();
                }
            }
        }

        /// <summary>
        /// Returns false when nothing needs sending or a refresh is still running; the work itself
        /// is done on a background task, so true means a frame was queued, not written.
        /// </summary>
        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                if (!this.stateComparer.HasChanged(state) && !forceRefresh && !this.settingsChanged)
                {
                    return false;
                }
                var runningRefresh = this.refreshTask;
                // The task clears refreshTask in its finally block, so in practice this is null
                // once the previous frame has been written.
                if (runningRefresh == null
                    || runningRefresh.Status == TaskStatus.RanToCompletion
                    || runningRefresh.Status == TaskStatus.Faulted)
                {
                    if (this.IsConnected)
                    {
                        // Cleared before the task starts so a setting change that arrives during
                        // the send sets it again and triggers another frame.
                        this.settingsChanged = false;
                        this.refreshTask = Task.Run(() =>
                        {
                            try
                            {
                                // Control is re-sent before every frame, so each refresh starts
                                // with the control command followed by the LED packets.
                                this.TakeControl();
                                this.SendLedPackets(state);
                            }
                            catch (Exception ex)
                            {
                                Current.Error("Device connection lost (SimagicBaseWheelDriver)");
                                Current.Error(ex.ToString());
                                this.IsConnected = false;
                            }
                            finally
                            {
                                // Clearing the field lets the next SendLeds start a new refresh
                                // without waiting on the task status.
                                this.refreshTask = null;
                            }
                        });
                    }
                }
                else
                {
                    // While a refresh is running the state is not recorded as sent, so the
                    // comparer still sees it as changed on the next call.
                    return false;
                }

                this.stateComparer.SetLastState(state);
                return true;
            }
            catch (Exception)
            {
                this.IsConnected = false;
                return false;
            }
        }

        private void SendLedPackets(LedDeviceState state)
        {
            // Rounds up to whole packets, e.g. 60 LEDs need two: LEDs 0 to 40 and then LEDs 41 to
            // 59, the second holding 19.
            var packetCount = (int)Math.Ceiling(this.totalLedCount / (double)LedsPerPacket);
            var absoluteEncoders = this.UseAbsoluteEncodersLights
                ? this.encodersPositions.Select(i => i < 0 ? -1 : (i + this.AbsoluteEncodersLightsOffset) % 12).ToArray()
                : null;

            for (var packet = 0; packet < packetCount; packet++)
            {
                var firstLed = packet * LedsPerPacket;
                var ledCount = Math.Min(LedsPerPacket, this.totalLedCount - firstLed);
                // Addition binds tighter than the bitwise OR, so the packet number is added to the
                // light command first: packet 0 is sent as 0x54 and packet 1 as 0x55.
                this.PrepareReport((byte)(ControllerSimHub | ForwardWheelCanFd | CommandLight1 + packet));

                var ledBase = 2;
                var nibbleIndex = 0;
                for (var offset = 0; offset < ledCount; offset++)
                {
                    var logicalLedIndex = firstLed + offset;
                    var color = this.mapper.GetColor(logicalLedIndex, state, absoluteEncoders);
                    // Each 8-bit channel keeps only its top four bits, e.g. 255 becomes 15 and
                    // 0x80 becomes 8, packed as R, G, B nibbles from byte 2.
                    WriteNibble(this.reportBuffer, ledBase, nibbleIndex++, (byte)(color.R >> 4));
                    WriteNibble(this.reportBuffer, ledBase, nibbleIndex++, (byte)(color.G >> 4));
                    WriteNibble(this.reportBuffer, ledBase, nibbleIndex++, (byte)(color.B >> 4));
                }

                this.WriteReport();
            }
        }

        private void TakeControl() => this.SendControl(true);

        private void ReleaseControl() => this.SendControl(false);

        /// <summary>
        /// Builds the control report: header and command in bytes 0 and 1, the wheel PID in bytes 2
        /// and 3, the vendor ID in bytes 4 and 5, and the enable flag in byte 6.
        /// </summary>
        private void SendControl(bool enabled)
        {
            this.PrepareReport(ControllerSimHub | ForwardWheelCanFd | CommandControl);
            WriteUInt16(this.reportBuffer, 2, (ushort)this.targetPid);
            WriteUInt16(this.reportBuffer, 4, SimagicVid);
            this.reportBuffer[6] = enabled ? (byte)1 : (byte)0;
            this.reportBuffer[7] = 0;
            this.WriteReport();
        }

        private void WriteReport()
        {
            // The 5 ms pause is taken inside the lock, so two writers sharing this device's lock
            // cannot send reports back to back.
            lock (this.writeLock)
            {
                this.hidStream.Write(this.reportBuffer);
                Thread.Sleep(UsbFrameIntervalMs);
            }
        }

        private void PrepareReport(byte command)
        {
            // Zeroing matters because WriteNibble keeps the other half of each byte, and a short
            // last packet must leave unused LED slots at zero.
            Array.Clear(this.reportBuffer, 0, this.reportBuffer.Length);
            this.reportBuffer[0] = FixedHeader;
            this.reportBuffer[1] = command;
        }

        /// <summary>
        /// Even nibble indices fill the low half of a byte and odd ones the high half, e.g. LED 0
        /// puts R and G into byte 2 and B into the low half of byte 3, and LED 1's R takes the high
        /// half of byte 3.
        /// </summary>
        private static void WriteNibble(byte[] buffer, int offset, int nibbleIndex, byte value)
        {
            var index = offset + (nibbleIndex / 2);
            if ((nibbleIndex & 1) == 0)
            {
                buffer[index] = (byte)((buffer[index] & 0xF0) | (value & 0x0F));
            }
            else
            {
                buffer[index] = (byte)((buffer[index] & 0x0F) | ((value & 0x0F) << 4));
            }
        }

        /// <summary>
        /// Little-endian: the vendor ID 0x3670 is written as 0x70 then 0x36.
        /// </summary>
        private static void WriteUInt16(byte[] buffer, int offset, ushort value)
        {
            buffer[offset] = (byte)(value & 0xFF);
            buffer[offset + 1] = (byte)((value >> 8) & 0xFF);
        }

        /// <summary>
        /// Order matters: the pending frame is allowed to finish before control is released, and
        /// the release is written before the stream is closed. Setting IsConnected false also lets
        /// the monitor loop exit on its next check.
        /// </summary>
        public void Dispose()
        {
            this.heartbeatMonitorCancellation?.Cancel();
            this.refreshTask?.Wait(2000);
            try
            {
                if (this.hidStream != null)
                {
                    this.ReleaseControl();
                }
            }
            catch
            {
                // Best-effort release only.
            }

            this.IsConnected = false;
            try
            {
                this.heartbeatMonitorTask?.Wait(1500);
            }
            catch
            {
                // The monitor may be inside a blocking native read during shutdown.
            }
            this.heartbeatMonitorCancellation?.Dispose();
            this.hidStream?.Close();
            this.hidStream?.Dispose();
        }

        public void Clear()
        {
            // Waiting first keeps SendLeds from returning false because a refresh is still busy;
            // the second wait lets the blank frame finish before returning.
            this.refreshTask?.Wait(2000);
            this.SendLeds(LedDeviceState.CreateEmpty(), true);
            this.refreshTask?.Wait(2000);
        }
    }

    /// <summary>
    /// Keeps one heartbeat reader per base controller device path and exposes which wheels are
    /// currently attached, raising ConnectionsChanged when that set or a reader's state changes.
    /// </summary>
    public sealed class SimagicBaseWheelListener : IDisposable
    {
        private readonly Thread discoveryThread;
        private readonly object readersLock = new object();
        /// <summary>
        /// Keyed by device path, ignoring case, matching the keys built during discovery; it is
        /// only touched under readersLock.
        /// </summary>
        private readonly Dictionary<string, BaseHeartbeatReader> readers = new Dictionary<string, BaseHeartbeatReader>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Lets a reader that lost its device, or Dispose, wake the discovery thread before its
        /// 2000 ms wait ends.
        /// </summary>
        private readonly AutoResetEvent refreshRequested = new AutoResetEvent(false);
        private volatile bool disposing;

        public event EventHandler ConnectionsChanged;

        public SimagicBaseWheelListener()
        {
            this.discoveryThread = new Thread(DiscoverBases)
            {
                Priority = ThreadPriority.BelowNormal,
                IsBackground = true
            };
            this.discoveryThread.Start();
        }

        /// <summary>
        /// Returns a snapshot list, holding only bases whose reader currently sees a recognised
        /// wheel.
        /// </summary>
        public IReadOnlyList<SimagicBaseWheelConnection> GetConnections()
        {
            lock (this.readersLock)
            {
                return this.readers.Values
                    .Where(i => i.WheelPid.HasValue)
                    .Select(i => new SimagicBaseWheelConnection(i.BasePid, i.WheelPid.Value))
                    .ToList();
            }
        }

        /// <summary>
        /// Each pass rebuilds the set of controller devices, drops readers whose path vanished or
        /// whose reader stopped, and starts readers for new paths. It then sleeps up to 2000 ms or
        /// until a reader asks for a refresh.
        /// </summary>
        private void DiscoverBases()
        {
            while (!this.disposing)
            {
                var changed = false;
                try
                {
                    // Devices without a path are skipped, and a path seen under more than one base
                    // PID keeps its first entry so ToDictionary does not throw on duplicate keys.
                    var candidates = SimagicBaseWheelDriver.BasePids
                        .SelectMany(basePid => SimagicBaseWheelDriver.GetBaseControllerHidCandidates(basePid)
                            .Select(device => new { BasePid = basePid, Device = device }))
                        .Where(i => !string.IsNullOrWhiteSpace(i.Device.DevicePath))
                        .GroupBy(i => i.Device.DevicePath, StringComparer.OrdinalIgnoreCase)
                        .Select(i => i.First())
                        .ToDictionary(i => i.Device.DevicePath, StringComparer.OrdinalIgnoreCase);

                    lock (this.readersLock)
                    {
                        // Disconnected readers are removed even if their path is still listed, so
                        // the add loop below opens a fresh reader for that path in the same pass.
                        foreach (var reader in this.readers.Where(i => !candidates.ContainsKey(i.Key) || !i.Value.IsConnected).ToList())
                        {
                            this.RemoveReader(reader.Key, reader.Value);
                            changed = true;
                        }

                        foreach (var candidate in candidates.Where(i => !this.readers.ContainsKey(i.Key)))
                        {
                            var reader = new BaseHeartbeatReader(candidate.Value.BasePid, candidate.Value.Device);
                            reader.Changed += this.Reader_Changed;
                            // A reader that could not open its device is disposed and left out, so
                            // the next pass tries that path again.
                            if (reader.Start())
                            {
                                this.readers.Add(candidate.Key, reader);
                            }
                            else
                            {
                                reader.Changed -= this.Reader_Changed;
                                reader.Dispose();
                            }
                        }
                    }
                }
                catch
                {
                    // Native disconnect/enumeration race. The next refresh will retry.
                }

                // Only removals set this flag; additions are reported later by the new reader's
                // own Changed event once it sees a wheel.
                if (changed && !this.disposing)
                {
                    this.ConnectionsChanged?.Invoke(this, EventArgs.Empty);
                }

                this.refreshRequested.WaitOne(2000);
            }
        }

        /// <summary>
        /// Called on a reader's thread, so ConnectionsChanged can fire from reader threads as well
        /// as from the discovery thread.
        /// </summary>
        private void Reader_Changed(object sender, EventArgs e)
        {
            if (this.disposing)
            {
                return;
            }

            this.ConnectionsChanged?.Invoke(this, EventArgs.Empty);
            // A reader that has stopped is cleaned up by the next discovery pass, which this
            // signal starts at once.
            if (sender is BaseHeartbeatReader reader && !reader.IsConnected)
            {
                this.refreshRequested.Set();
            }
        }

        /// <summary>
        /// Callers hold readersLock; unsubscribing before disposing keeps the reader's final
        /// Changed event from reaching the listener.
        /// </summary>
        private void RemoveReader(string path, BaseHeartbeatReader reader)
        {
            this.readers.Remove(path);
            reader.Changed -= this.Reader_Changed;
            reader.Dispose();
        }

        public void Dispose()
        {
            this.disposing = true;
            this.refreshRequested.Set();

            // Readers are stopped under the same lock the discovery pass uses, so a pass in
            // progress cannot add a reader after this loop.
            lock (this.readersLock)
            {
                foreach (var reader in this.readers.Values)
                {
                    reader.Changed -= this.Reader_Changed;
                    reader.Dispose();
                }

                this.readers.Clear();
            }

            // Only release the wake-up handle after the worker has actually
            // returned. A short join may expire while WaitOne(2000) is pending;
            // disposing at that point can leave the discovery thread with a
            // disposed handle. The thread remains a background worker, so an
            // unexpected native HID stall cannot keep the process alive.
            if (Thread.CurrentThread != this.discoveryThread && this.discoveryThread.Join(3000))
            {
                this.refreshRequested.Dispose();
            }
        }

        /// <summary>
        /// Reads heartbeats from one controller device on its own background thread and tracks the
        /// wheel PID they report, or null when there is none.
        /// </summary>
        private sealed class BaseHeartbeatReader : IDisposable
        {
            private const int HeartbeatTimeoutMs = 5000;
            private readonly HidDevice device;
            private readonly object stateLock = new object();
            private IHIDStreamWrapper stream;
            /// <summary>
            /// Null means no recognised wheel; read and written only under stateLock.
            /// </summary>
            private int? wheelPid;
            private volatile bool disposing;
            private volatile bool isConnected;

            public int BasePid { get; }
            public bool IsConnected => this.isConnected;
            public int? WheelPid { get { lock (this.stateLock) { return this.wheelPid; } } }
            public event EventHandler Changed;

            public BaseHeartbeatReader(int basePid, HidDevice device)
            {
                this.BasePid = basePid;
                this.device = device;
            }

            /// <summary>
            /// Returns false without starting a thread when the device cannot be opened;
            /// IsConnected is set before the thread starts, so discovery does not drop a reader
            /// that has just begun.
            /// </summary>
            public bool Start()
            {
                if (!this.device.TryOpenWrapper(out this.stream))
                {
                    return false;
                }

                this.stream.ReadTimeout = 1000;
                this.isConnected = true;
                var thread = new Thread(this.ReadHeartbeats)
                {
                    Priority = ThreadPriority.BelowNormal,
                    IsBackground = true
                };
                thread.Start();
                return true;
            }

            private void ReadHeartbeats()
            {
                var lastHeartbeat = DateTime.UtcNow;
                try
                {
                    while (!this.disposing)
                    {
                        try
                        {
                            // Each heartbeat resets the silence timer; a PID that is not a wheel
                            // behind the base clears the wheel PID instead of keeping the old one.
                            if (SimagicBaseHeartbeatParser.TryParse(this.stream.Read(), out var heartbeat))
                            {
                                lastHeartbeat = DateTime.UtcNow;
                                this.SetWheelPid(SimagicUsbIds.IsBaseThroughWheelProductId(heartbeat.Pid) ? heartbeat.Pid : null);
                            }
                        }
                        catch (TimeoutException)
                        {
                        }

                        // Five seconds without a heartbeat clears the wheel PID but keeps the
                        // reader running, so a wheel that comes back is picked up again.
                        if (DateTime.UtcNow.Subtract(lastHeartbeat).TotalMilliseconds > HeartbeatTimeoutMs)
                        {
                            this.SetWheelPid(null);
                        }
                    }
                }
                catch
                {
                    // Device/path removal. Discovery will recreate after reconnect.
                }
                finally
                {
                    // Any exit, from Dispose or a read failure, marks the reader disconnected and
                    // raises Changed even when the PID was already null, so the listener always
                    // learns the reader stopped.
                    this.isConnected = false;
                    this.SetWheelPid(null);
                    this.Changed?.Invoke(this, EventArgs.Empty);
                }
            }

            private void SetWheelPid(int? newWheelPid)
            {
                bool changed;
                lock (this.stateLock)
                {
                    // Changed is raised outside the lock and only on a real change, e.g. a steady
                    // stream of heartbeats from one wheel raises it once.
                    changed = this.wheelPid != newWheelPid;
                    this.wheelPid = newWheelPid;
                }

                if (changed)
                {
                    this.Changed?.Invoke(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Sets the flag the read loop checks after each read and closes the stream; the loop
            /// then ends on its own thread, raising Changed from its finally block.
            /// </summary>
            public void Dispose()
            {
                this.disposing = true;
                try { this.stream?.Close(); } catch { }
                try { this.stream?.Dispose(); } catch { }
                this.stream = null;
            }
        }
    }
}
