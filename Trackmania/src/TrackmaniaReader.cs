/*
 * Opens the named memory-mapped file that the game publishes and copies the telemetry struct out
 * of it on demand. Start arms a one-second auto-reset timer whose handler calls OpenExisting. On
 * success the handler stops the timer and marks the reader CONNECTED. Data creates a fresh view on
 * each call, reads Marshal.SizeOf(T) bytes and marshals them into the struct. It throws
 * GameNotStartedException while the status is DISCONNECTED or no mapping has been opened.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.IO;
using System.Runtime.InteropServices;
using System.Timers;

namespace Trackmania
{
    internal class GameNotStartedException : Exception
    {
        /// <summary>
        /// Thrown by ReadMemoryMappedFile when no mapping is available to read.
        /// </summary>
        public GameNotStartedException() : base("Shared Memory not connected, is Assetto Corsa running and have you run assettoCorsa.Start()?") { }
    }

    enum MEMORY_STATUS
    {
        DISCONNECTED = 0,
        CONNECTING,
        CONNECTED,
    }

    [System.Diagnostics.DebuggerNonUserCode]
    public class TrackmaniaReader : IDisposable
    {

        Timer sharedMemoryRetryTimer;

        /// <summary>
        /// CONNECTING does not count as running, so a failed attempt leaves IsRunning false.
        /// </summary>
        public bool IsRunning { get => memoryStatus == MEMORY_STATUS.CONNECTED; }

        private MEMORY_STATUS memoryStatus;

        /// <summary>
        /// The constructor replaces this initial value before any connection attempt.
        /// </summary>
        public string MMFName = "$Race$";

        MemoryMappedFile mmf;
        public TrackmaniaReader()
        {
            MMFName = "ManiaPlanet_Telemetry";
            // Retries once per second until OpenExisting succeeds; AutoReset keeps it firing after
            // each attempt.
            sharedMemoryRetryTimer = new Timer(1000);
            sharedMemoryRetryTimer.AutoReset = true;
            sharedMemoryRetryTimer.Elapsed += sharedMemoryRetryTimer_Elapsed;
            // Sets DISCONNECTED explicitly so reads fail until a connection succeeds.
            Stop();
        }

        public void Start()
        {
            sharedMemoryRetryTimer.Start();            
        }

        private void sharedMemoryRetryTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ConnectToSharedMemory();
        }

        /// <summary>
        /// On FileNotFoundException the status stays CONNECTING and the timer keeps running, so the
        /// next tick retries.
        /// </summary>
        private bool ConnectToSharedMemory()
        {
            try {
                memoryStatus = MEMORY_STATUS.CONNECTING;

                mmf = MemoryMappedFile.OpenExisting(MMFName);
                sharedMemoryRetryTimer.Stop();
                memoryStatus = MEMORY_STATUS.CONNECTED;
                return true;
            }
            catch (FileNotFoundException) {
                return false;
            }
        }

        public void Stop()
        {
            memoryStatus = MEMORY_STATUS.DISCONNECTED;
            sharedMemoryRetryTimer.Stop();
        }


        public MMF.STelemetry Data()
        {
            return ReadMemoryMappedFile<MMF.STelemetry>(mmf);
        }


        private T ReadMemoryMappedFile<T>(MemoryMappedFile MMF)
        {
            if (memoryStatus == MEMORY_STATUS.DISCONNECTED || MMF == null)
                throw new GameNotStartedException();

            using (var mmStream = MMF.CreateViewStream())
            using (BinaryReader binReader = new BinaryReader(mmStream))
            {
                // The byte count comes from the marshalled layout, not the managed one. ReadBytes
                // returns fewer bytes if the view is shorter.
                int dataSizeInBytes = Marshal.SizeOf(typeof(T));

                var byteArray = binReader.ReadBytes(dataSizeInBytes);

                // Pinning keeps the array at a fixed address while PtrToStructure copies from it;
                // the handle is freed right after the copy.
                GCHandle handle = GCHandle.Alloc(byteArray, GCHandleType.Pinned);
                var data = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
                handle.Free();

                return data;
            }
        }

        public void Dispose()
        {
            // Any exception from stopping or disposing is swallowed, so Dispose never throws.
            try
            {
                Stop();
                if (mmf!=null) mmf.Dispose();
            } catch (Exception)
            {
            }

        }
    }
}
