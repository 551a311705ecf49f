/*
 * Runs a background thread that waits on a named Windows event and, each time it is signalled,
 * reads a FlightData frame from the shared-memory Reader, stamps it with times from one Stopwatch,
 * caches it and raises OnFrame. Until the event opens, the loop sleeps 16 ms per pass and retries
 * opening it about once a second, producing no frames. Start must be called before frames flow,
 * and GetCurrentData gives callers the cached frame or a direct read. Dispose stops the loop,
 * waits up to 500 ms for the thread, then closes the handle and the reader.
 */
using F4SharedMem;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace F4SharedMem {
    public sealed class TimedFalconReader : IDisposable {
        private readonly Reader _reader = new Reader();
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private nint _hEvent = IntPtr.Zero;
        private Thread _thread;
        private volatile bool _running;
        /// <summary>
        /// Stopwatch tick of the previous delivered frame; 0 means none yet, so the next frame gets
        /// a DeltaSeconds of 0.
        /// </summary>
        private long _lastTick;

        private const int PollIntervalMs = 10;
        private const int EventRetryMs = 1000;
        private const int EventWaitTimeoutMs = 3000;

        public event Action<FlightData> OnFrame;
        /// <summary>
        /// Set to null when a read returns null, which makes GetCurrentData fall back to a direct
        /// read.
        /// </summary>
        private volatile FlightData lastFrame = null;

        public void Start() {
            // A second Start while running does nothing.
            if (_running) return;
            _running = true;
            _thread = new Thread(ReadLoop) { IsBackground = true, Name = "BMS Timed Reader" };
            _thread.Start();
        }

        private void ReadLoop() {
            // Starting at 0 means the first open attempt happens only once the stopwatch, started
            // at construction, has passed 1000 ms.
            long lastEventAttemptTick = 0;
            while (_running) {
                bool dataReady = false;

                if (_hEvent != IntPtr.Zero) {
                    uint waitResult = NativeEvent.WaitForSingleObject(_hEvent, EventWaitTimeoutMs);
                    // Zero is a signalled event; any other result, such as a timeout after 3000
                    // ms, loops back without reading.
                    if (waitResult != 0) {
                        continue;
                    }
                    dataReady = true;
                } else {
                    Thread.Sleep(16);
                    dataReady = false;

                    long currentTick = _stopwatch.ElapsedTicks;
                    double msSinceLastAttempt = TicksToMs(currentTick - lastEventAttemptTick);
                    if (msSinceLastAttempt >= EventRetryMs) {
                        TryOpenEvent();
                        lastEventAttemptTick = currentTick;
                    }
                }

                if (dataReady) {
                    FlightData data = _reader.GetCurrentData();
                    if (data == null) {
                        lastFrame = null;
                        continue;
                    }

                    long tick = _stopwatch.ElapsedTicks;
                    // Example: ticks 5,000,000 apart at a frequency of 10,000,000 per second give
                    // a DeltaSeconds of 0.5.
                    if (_lastTick != 0) {
                        data.DeltaSeconds = (double)(tick - _lastTick) / Stopwatch.Frequency;
                    } else {
                        data.DeltaSeconds = 0.0;
                    }
                    // Measured from this object's construction, not from Start.
                    data.ElapsedMs = (double)tick * 1000.0 / Stopwatch.Frequency;
                    _lastTick = tick;

                    lastFrame = data;
                    OnFrame?.Invoke(data);
                }
            }
        }

        private void TryOpenEvent() {
            if (_hEvent != IntPtr.Zero) return;

            nint hEvent = NativeEvent.OpenEvent(NativeEvent.SYNCHRONIZE, false, "BMS_RTTExport_Done");
            if (hEvent != IntPtr.Zero) {
                this._hEvent = hEvent;
                // Resets the delta so the first signalled frame does not span the polling period.
                _lastTick = 0;
            }
        }

        private static double TicksToMs(long ticks) {
            return (double)ticks * 1000.0 / Stopwatch.Frequency;
        }

        public void Dispose() {
            _running = false;
            _thread?.Join(500);
            if (_hEvent != IntPtr.Zero) {
                NativeEvent.CloseHandle(_hEvent);
            }
            _reader.Dispose();
        }

        internal FlightData GetCurrentData() {
            if (lastFrame == null) {
                long tick = _stopwatch.ElapsedTicks;
                FlightData data = _reader.GetCurrentData();
                if (data != null) {
                    // Only ElapsedMs is set here; DeltaSeconds is left as the reader returned it.
                    data.ElapsedMs = (double)tick * 1000.0 / Stopwatch.Frequency;
                }
                return data;
            } else {
                // The volatile field is read again; if the loop cleared it since the check, this
                // falls back to a direct read.
                return lastFrame ?? _reader.GetCurrentData();
            }
        }

        internal static class NativeEvent {
            public const uint SYNCHRONIZE = 0x00100000;
            public const uint EVENT_MODIFY_STATE = 0x00000002;
            public const uint INFINITE = 0xFFFFFFFF;

            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern nint OpenEvent(uint dwDesiredAccess, bool bInheritHandle, string lpName);

            [DllImport("kernel32.dll")]
            public static extern uint WaitForSingleObject(nint hHandle, uint dwMilliseconds);

            [DllImport("kernel32.dll")]
            public static extern bool CloseHandle(nint hObject);
        }
    }
}
