using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Timers;

namespace GameReaderCommon
{
    /// <summary>
    /// Reads a structure that a game publishes in a named shared memory map. The map is opened
    /// either by Start (with autoReconnect a timer then retries every second until it opens) or on
    /// demand by TryOpenDebounced, which tries at most once a second. Read copies the bytes first;
    /// ReadFast reads the structure straight from the mapped view.
    /// </summary>
    public class SharedMemoryReader<T> : IDisposable where T : struct
    {
        private readonly object sync = new object();
        private readonly Timer retryTimer;
        private readonly bool autoReconnect;
        private MemoryMappedFile mmf;
        private MemoryMappedViewAccessor view;
        private DateTime lastOpenAttempt = DateTime.MinValue;
        private DateTime connectedAt;

        public SharedMemoryReader(string mmfName, bool autoReconnect = true)
        {
            this.mmfName = mmfName;
            this.autoReconnect = autoReconnect;
            retryTimer = new Timer(1000) { AutoReset = true };
            retryTimer.Elapsed += (s, e) => TryOpen();
        }

        private readonly string mmfName;

        /// <summary>
        /// A map held open for more than 5 seconds is closed and opened again, so a map the game
        /// left behind when it closed is not taken for a running game.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                lock (sync)
                {
                    if (view != null && (DateTime.Now - connectedAt).TotalSeconds > 5)
                    {
                        Close();
                        return TryOpen();
                    }
                    return view != null || TryOpenDebounced();
                }
            }
        }

        public void Start()
        {
            if (!TryOpen() && autoReconnect)
            {
                retryTimer.Start();
            }
        }

        public void Stop()
        {
            retryTimer.Stop();
            Close();
        }

        private bool initialConnectRaised;

        /// <summary>
        /// Raised once, the first time the map opens (the readers log what the game publishes).
        /// </summary>
        public event EventHandler OnInitialConnect;

        /// <summary>
        /// True when the map is open; otherwise tries to open it, but not more than once a second.
        /// </summary>
        public bool TryOpenDebounced()
        {
            lock (sync)
            {
                if (view != null) return true;
                if ((DateTime.Now - lastOpenAttempt).TotalSeconds < 1) return false;
                return TryOpen();
            }
        }

        private bool TryOpen()
        {
            lock (sync)
            {
                if (view != null) return true;
                lastOpenAttempt = DateTime.Now;
                try
                {
                    mmf = MemoryMappedFile.OpenExisting(mmfName, MemoryMappedFileRights.Read);
                    view = mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
                    connectedAt = DateTime.Now;
                    retryTimer.Stop();
                    if (!initialConnectRaised)
                    {
                        initialConnectRaised = true;
                        OnInitialConnect?.Invoke(this, EventArgs.Empty);
                    }
                    return true;
                }
                catch (Exception ex) when (ex is FileNotFoundException || ex is IOException || ex is UnauthorizedAccessException || ex is PlatformNotSupportedException)
                {
                    Close();
                    return false;
                }
            }
        }

        private void Close()
        {
            lock (sync)
            {
                view?.Dispose();
                view = null;
                mmf?.Dispose();
                mmf = null;
            }
        }

        /// <summary>
        /// The structure as it stands in the map now, copied out first; default when not open.
        /// </summary>
        public T Read()
        {
            lock (sync)
            {
                if (view == null) return default(T);
                var size = Marshal.SizeOf(typeof(T));
                var buffer = new byte[size];
                view.ReadArray(0, buffer, 0, (int)Math.Min(size, view.Capacity));
                var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                try
                {
                    return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
                }
                finally
                {
                    handle.Free();
                }
            }
        }

        /// <summary>
        /// Like Read, without the intermediate copy; the map must hold a whole T.
        /// </summary>
        public unsafe T ReadFast()
        {
            lock (sync)
            {
                if (view == null) return default(T);
                byte* pointer = null;
                view.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
                try
                {
                    return (T)Marshal.PtrToStructure((IntPtr)(pointer + view.PointerOffset), typeof(T));
                }
                finally
                {
                    view.SafeMemoryMappedViewHandle.ReleasePointer();
                }
            }
        }

        public T Data()
        {
            return Read();
        }

        public void Dispose()
        {
            Stop();
            retryTimer.Dispose();
        }
    }
}
