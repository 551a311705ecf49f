/*
 * Shares one background HID reader per device path among any number of lightweight bridge objects,
 * so several callers can send reports and query recent input without each opening the device. A
 * bridge resolves a device by vendor and product id plus optional usage filters, then registers
 * with the reader held in a static registry keyed case-insensitively by path; the reader's thread
 * starts on the first registration. That thread opens the stream lazily, blocks on reads and keeps
 * the latest 50 reports, which bridges search by byte prefix. Bridges are held weakly, so when a
 * loop pass finds none left for a grace second the reader marks itself disposed and leaves the
 * registry; a lost device also stops it for good.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LanleLio.HIDWrapper;
using HidSharp;

namespace SimHub.Plugins.Devices
{
    /// <summary>
    /// Holds no state besides its reader, so two bridges on the same path report identical property
    /// values.
    /// </summary>
    public sealed class LazyHidBridge
    {
        private readonly LazyHidReader _reader;

        /// <summary>
        /// Takes the first device with these ids whatever its usage; the internal constructor
        /// throws InvalidOperationException when none is present, so construction fails instead of
        /// waiting for the device.
        /// </summary>
        public LazyHidBridge(int vendorId, int productId)
            : this(FindDevice(vendorId, productId, null, null), null, null)
        {
        }

        public LazyHidBridge(int vendorId, int productId, TimeSpan reconnectInterval)
            : this(vendorId, productId, null, null, reconnectInterval)
        {
        }

        public LazyHidBridge(int vendorId, int productId, int? usagePage, int? usage)
            : this(FindDevice(vendorId, productId, usagePage, usage), usagePage, usage)
        {
        }

        public LazyHidBridge(int vendorId, int productId, int? usagePage, int? usage, TimeSpan reconnectInterval)
            : this(FindDevice(vendorId, productId, usagePage, usage), usagePage, usage)
        {
        }

        internal LazyHidBridge(HidDevice device, int? usagePage, int? usage)
        {
            if (device == null)
            {
                throw new InvalidOperationException("No HID device matching the requested criteria is currently available.");
            }

            // Readers are keyed by device path without regard to case. A later bridge on the same
            // path reuses the existing reader and keeps that reader's usage page and usage, even
            // if it asked for different ones.
            // A reader that stopped before the bridge was added has already left the registry, so
            // the bridge then moves to the reader now registered for the path.
            LazyHidReader reader;
            // Removal by ReadLoop happens under the reader's lock after a last bridge check, so if
            // the registry still returns this reader after AddBridge, that check will see the new
            // bridge; a different instance means the reader had already left, and the loop
            // registers with the new one.
            do
            {
                reader = LazyHidReaderRegistry.GetOrCreate(device.DevicePath, device.VendorID, device.ProductID, usagePage, usage);
                reader.AddBridge(this);
            }
            while (!ReferenceEquals(reader, LazyHidReaderRegistry.GetOrCreate(device.DevicePath, device.VendorID, device.ProductID, usagePage, usage)));
            _reader = reader;
        }

        public string DevicePath => _reader.DevicePath;

        public bool IsConnected => _reader.IsConnected;

        public int VendorId => _reader.VendorId;

        public int ProductId => _reader.ProductId;

        public int? UsagePage => _reader.UsagePage;

        public int? Usage => _reader.Usage;

        public bool Write(params int[] data)
        {
            if (data == null) throw new ArgumentNullException("data");
            return Write((IEnumerable<int>)data);
        }

        public bool Write(IEnumerable<int> data)
        {
            if (data == null) throw new ArgumentNullException("data");
            // Every value is converted before TryWrite runs, so one value outside 0 to 255 throws
            // ArgumentOutOfRangeException with nothing sent; a missing or lost device gives false
            // rather than an exception.
            return _reader.TryWrite(data.Select(ToByte).ToArray());
        }

        public bool Write(byte[] data)
        {
            if (data == null) throw new ArgumentNullException("data");
            return _reader.TryWrite(data.ToArray());
        }

        public byte[] GetLastMessageStartingWith(params int[] filter)
        {
            if (filter == null) throw new ArgumentNullException("filter");
            // Searches stored reports from newest to oldest, with -1 as a wildcard. Example:
            // {0x01, -1, 0x05} returns a copy of the newest report whose bytes 0 and 2 are 0x01
            // and 0x05; an empty filter returns the newest report, and no match returns null.
            return _reader.GetLastMessageStartingWith(filter);
        }

        public byte[] GetLastMessageStartingWith(IEnumerable<int> filter)
        {
            if (filter == null) throw new ArgumentNullException("filter");
            return GetLastMessageStartingWith(filter.ToArray());
        }

        private static byte ToByte(int value)
        {
            if (value < 0 || value > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("value", "HID write values must be between 0 and 255.");
            }

            return (byte)value;
        }

        private static HidDevice FindDevice(int vendorId, int productId, int? usagePage, int? usage)
        {
            return DeviceList.Local.GetHidDevices(vendorId, productId, null, null)
                .FirstOrDefault(i => i.MatchUsage(usagePage, usage));
        }
    }

    internal sealed class LazyHidReader : IDisposable
    {
        private const int MaxMessages = 50;
        /// <summary>
        /// How long the loop waits for a new bridge after the last one is gone before it stops.
        /// </summary>
        private static readonly TimeSpan DisposeGraceDelay = TimeSpan.FromMilliseconds(1000);
        private readonly Thread _thread;
        private bool _disposed;
        private bool _firstReportLogged;
        private bool _started;
        /// <summary>
        /// Volatile so IsConnected can be read without taking either lock.
        /// </summary>
        private volatile bool _isConnected;
        private HidStream _stream;

        /// <summary>
        /// _lock guards the bridge list, the report queue and the _disposed, _started and
        /// _firstReportLogged flags; _streamLock guards only _stream, so opening or writing never
        /// waits on report bookkeeping.
        /// </summary>
        private readonly object _lock = new object();
        private readonly object _streamLock = new object();
        private readonly List<WeakReference<LazyHidBridge>> _bridges = new List<WeakReference<LazyHidBridge>>();
        private readonly Queue<byte[]> _messages = new Queue<byte[]>(MaxMessages);

        public LazyHidReader(string devicePath, int vendorId, int productId, int? usagePage, int? usage)
        {
            if (string.IsNullOrWhiteSpace(devicePath)) throw new ArgumentException("Device path is required.", "devicePath");
            DevicePath = devicePath;
            VendorId = vendorId;
            ProductId = productId;
            UsagePage = usagePage;
            Usage = usage;
            // Created here but started only by the first AddBridge, as a background thread that
            // does not keep the process alive. For VID 0x1234, PID 0xABCD and no usage the name
            // reads Lazy HID reader 1234:ABCD:*:*.
            _thread = new Thread(ReadLoop)
            {
                IsBackground = true,
                Name = string.Format("Lazy HID reader {0:X4}:{1:X4}:{2}:{3}", vendorId, productId, usagePage?.ToString("X4") ?? "*", usage?.ToString("X4") ?? "*")
            };
        }

        public string DevicePath { get; }

        public bool IsConnected => _isConnected;

        public int VendorId { get; }

        public int ProductId { get; }

        public int? UsagePage { get; }

        public int? Usage { get; }

        public byte[] GetLastMessageStartingWith(params int[] filter)
        {
            if (filter == null) throw new ArgumentNullException("filter");

            lock (_lock)
            {
                var message = _messages.Reverse().FirstOrDefault(candidate => Matches(candidate, filter));
                return message == null ? null : message.ToArray();
            }
        }

        public byte[] GetLastMessageStartingWith(IEnumerable<int> filter)
        {
            if (filter == null) throw new ArgumentNullException("filter");
            return GetLastMessageStartingWith(filter.ToArray());
        }

        public void AddBridge(LazyHidBridge bridge)
        {
            if (bridge == null) throw new ArgumentNullException("bridge");

            lock (_lock)
            {
                PruneDeadBridges();
                // A weak reference lets a bridge the caller drops be collected and pruned, which
                // is what eventually lets the reader stop.
                _bridges.Add(new WeakReference<LazyHidBridge>(bridge));
                if (!_started)
                {
                    _started = true;
                    _thread.Start();
                }
            }
        }

        public bool HasAliveBridges()
        {
            lock (_lock)
            {
                PruneDeadBridges();
                return _bridges.Count > 0;
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
            }

            // The flag stops the loop at its next check, and closing the stream makes a pending
            // blocking read throw so the thread leaves Read.
            CloseStream();
        }

        public bool TryWrite(byte[] data)
        {
            if (data == null) throw new ArgumentNullException("data");
            // A reader stopped by device loss or idle shutdown stays disposed, so bridges still
            // holding it get false from every write.
            if (IsDisposed()) return false;

            try
            {
                HidStream stream;
                // Opening and writing under _streamLock keeps CloseStream from disposing the
                // stream mid-write; ReadLoop reads without this lock, so a read and a write can
                // run at the same time.
                lock (_streamLock)
                {
                    if (_stream == null && !TryOpenDevicePath())
                    {
                        Logging.Current.Info(string.Format("Lazy HID : write failed, device instance unavailable. DevicePath='{0}' (VID=0x{1:X4}, PID=0x{2:X4}, UsagePage={3}, Usage={4})", DevicePath, VendorId, ProductId, FormatNullableHex(UsagePage), FormatNullableHex(Usage)));
                        return false;
                    }

                    stream = _stream;
                    stream.Write(data);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logging.Current.Info(string.Format("Lazy HID : write failed, device instance lost. DevicePath='{0}' (VID=0x{1:X4}, PID=0x{2:X4}, UsagePage={3}, Usage={4}) : {5}", DevicePath, VendorId, ProductId, FormatNullableHex(UsagePage), FormatNullableHex(Usage), ex.Message));
                // Closing here makes the read thread's pending read fail; ReadLoop sees the stream
                // was replaced and reopens, and a later write reopens through TryOpenDevicePath.
                CloseStream();
                return false;
            }
        }

        private void ReadLoop()
        {
            while (!IsDisposed())
            {
                if (!HasAliveBridges() && !WaitForBridgeDuringGraceDelay())
                {
                    // Checks once more for a bridge, then marks itself disposed and leaves the
                    // registry under the lock. Remove only drops this exact instance, so a newer
                    // reader registered under the same path is kept.
                    lock (_lock)
                    {
                        if (HasAliveBridges()) continue;
                        _disposed = true;
                        LazyHidReaderRegistry.Remove(this);
                    }

                    CloseStream();
                    return;
                }

                HidStream stream = null;
                try
                {
                    // Opening is deferred to the loop's first pass; if the device path is no
                    // longer present the reader stops permanently instead of polling.
                    if (_stream == null && !TryOpenDevicePath())
                    {
                        Logging.Current.Info(string.Format("Lazy HID : device instance unavailable, stopping reader. DevicePath='{0}' (VID=0x{1:X4}, PID=0x{2:X4}, UsagePage={3}, Usage={4})", DevicePath, VendorId, ProductId, FormatNullableHex(UsagePage), FormatNullableHex(Usage)));
                        Dispose();
                        LazyHidReaderRegistry.Remove(this);
                        return;
                    }

                    stream = _stream;
                    // Read blocks indefinitely because ReadTimeout is Timeout.Infinite, so bridge
                    // pruning and the disposal flag are checked only after a report arrives or the
                    // read fails.
                    var message = stream.Read();
                    if (message != null && message.Length > 0)
                    {
                        LogFirstReport(message);
                        AddMessage(message);
                    }
                }
                catch (Exception ex)
                {
                    // A stream closed by a failed write is reopened instead of stopping the reader.
                    if (stream != null && !ReferenceEquals(stream, _stream) && !IsDisposed()) continue;

                    // Any other read error counts as device loss, and the reader does not retry.
                    Logging.Current.Info(string.Format("Lazy HID : device instance lost, stopping reader. DevicePath='{0}' (VID=0x{1:X4}, PID=0x{2:X4}, UsagePage={3}, Usage={4}) : {5}", DevicePath, VendorId, ProductId, FormatNullableHex(UsagePage), FormatNullableHex(Usage), ex.Message));
                    Dispose();
                    LazyHidReaderRegistry.Remove(this);
                    return;
                }
            }

            // Reached when Dispose was called from outside the loop.
            LazyHidReaderRegistry.Remove(this);
        }

        private bool TryOpenDevicePath()
        {
            lock (_streamLock)
            {
                if (_stream != null) return true;

                // Usage is not checked again here: the stored path, compared case-insensitively,
                // selects the interface the bridge first resolved.
                var device = DeviceList.Local.GetHidDevices(VendorId, ProductId, null, null)
                    .FirstOrDefault(i => string.Equals(i.DevicePath, DevicePath, StringComparison.OrdinalIgnoreCase));
                if (device != null && device.TryOpen(out HidStream stream))
                {
                    stream.ReadTimeout = Timeout.Infinite;
                    _stream = stream;
                    _isConnected = true;
                    Logging.Current.Info(string.Format("Lazy HID : connected. DevicePath='{0}' (VID=0x{1:X4}, PID=0x{2:X4}, UsagePage={3}, Usage={4})", DevicePath, VendorId, ProductId, FormatNullableHex(UsagePage), FormatNullableHex(Usage)));
                    return true;
                }

                // Covers both a device no longer listed and a failed TryOpen.
                _isConnected = false;
                return false;
            }
        }

        private void AddMessage(byte[] message)
        {
            if (message == null) return;

            lock (_lock)
            {
                _messages.Enqueue(message.ToArray());
                // Example: with 50 reports stored, the 51st is enqueued and then the oldest
                // dequeued, leaving 50.
                while (_messages.Count > MaxMessages)
                {
                    _messages.Dequeue();
                }
            }
        }

        private void LogFirstReport(byte[] message)
        {
            // The unlocked check keeps later reports cheap; the locked recheck ensures only one
            // caller logs. Bytes are logged as hex, e.g. 01 A0 FF.
            if (_firstReportLogged) return;

            lock (_lock)
            {
                if (_firstReportLogged) return;
                _firstReportLogged = true;
            }

            Logging.Current.Info(string.Format("Lazy HID : first report received. DevicePath='{0}' (VID=0x{1:X4}, PID=0x{2:X4}, UsagePage={3}, Usage={4})", DevicePath, VendorId, ProductId, FormatNullableHex(UsagePage), FormatNullableHex(Usage)));
            Logging.Current.Info(string.Format("Lazy HID : first report content. DevicePath='{0}' Length={1} Data={2}", DevicePath, message.Length, string.Join(" ", message.Select(i => i.ToString("X2")))));
        }

        private void CloseStream()
        {
            // Cleared before taking the lock so IsConnected reports false at once; _stream is
            // nulled in finally even if disposing throws, so the next open starts afresh.
            _isConnected = false;
            lock (_streamLock)
            {
                try
                {
                    _stream?.Dispose();
                }
                catch
                {
                }
                finally
                {
                    _stream = null;
                }
            }
        }

        private bool IsDisposed()
        {
            lock (_lock)
            {
                return _disposed;
            }
        }

        private void PruneDeadBridges()
        {
            _bridges.RemoveAll(reference => !reference.TryGetTarget(out _));
        }

        private bool WaitForBridgeDuringGraceDelay()
        {
            var graceDelayEndsAt = DateTime.UtcNow + DisposeGraceDelay;
            // Polls every 50 ms, about 20 times across the one-second delay, and checks once more
            // after the deadline or after disposal.
            while (!IsDisposed() && DateTime.UtcNow < graceDelayEndsAt)
            {
                Thread.Sleep(50);

                if (HasAliveBridges())
                {
                    return true;
                }
            }

            return HasAliveBridges();
        }

        private static bool Matches(byte[] message, int[] filter)
        {
            // A filter longer than the report never matches, and values are range-checked only at
            // positions actually compared, so an out-of-range value after a mismatch, or with no
            // stored reports, raises no error.
            if (filter.Length > message.Length)
            {
                return false;
            }

            for (int i = 0; i < filter.Length; i++)
            {
                if (filter[i] < -1 || filter[i] > byte.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("filter", "Filter values must be between 0 and 255, or -1 as wildcard.");
                }

                if (filter[i] != -1 && message[i] != (byte)filter[i])
                {
                    return false;
                }
            }

            return true;
        }

        private static string FormatNullableHex(int? value)
        {
            // Example: 1 gives 0x0001 and null gives *.
            return value.HasValue ? string.Format("0x{0:X4}", value.Value) : "*";
        }
    }

    internal static class LazyHidReaderRegistry
    {
        private static readonly object Lock = new object();
        private static readonly Dictionary<string, LazyHidReader> Readers = new Dictionary<string, LazyHidReader>();

        public static LazyHidReader GetOrCreate(string devicePath, int vendorId, int productId, int? usagePage, int? usage)
        {
            // Upper-casing the path makes lookups case-insensitive, so paths differing only in
            // case share one reader.
            string key = GetKey(devicePath);
            lock (Lock)
            {
                if (!Readers.TryGetValue(key, out LazyHidReader reader))
                {
                    reader = new LazyHidReader(devicePath, vendorId, productId, usagePage, usage);
                    Readers.Add(key, reader);
                }

                return reader;
            }
        }

        public static void Remove(LazyHidReader reader)
        {
            if (reader == null) return;

            lock (Lock)
            {
                string key = GetKey(reader.DevicePath);
                if (Readers.TryGetValue(key, out LazyHidReader currentReader) && ReferenceEquals(currentReader, reader))
                {
                    Readers.Remove(key);
                }
            }
        }

        private static string GetKey(string devicePath)
        {
            return devicePath?.ToUpperInvariant();
        }
    }
}
