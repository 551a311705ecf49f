/*
 * Connects to a named memory-mapped file, retrying every second on a timer until the mapping
 * opens. Reading IsRunning drops and reopens the mapping once it is over five seconds old, and
 * restarts the timer if the reopen fails. Data reads the struct through whatever mapping is
 * current.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Threading;
using System.IO;
using System.Timers;

namespace GameReaderCommon
{
    class GameNotStartedException : Exception
    {

        public GameNotStartedException() : base("Shared Memory not connected")
        {
        }


    }

    public partial class SharedMemoryReaderLegacy<T> : IDisposable
    {
        public DateTime ConnectedAt { get; private set; }
        public bool IsRunning
        {
            get
            {
                // Check if the SharedMemory is still available, if not, recreate the connection.
                if (DateTime.Now - ConnectedAt > TimeSpan.FromSeconds(5) && mmf != null)
                {
                    mmf?.Dispose();
                    mmf = null;

                    if (!ConnectToSharedMemory())
                        sharedMemoryRetryTimer.Start();
                }


                return mmf != null;
            }
        }
        public string MMFName = "$Race$";


        private System.Timers.Timer sharedMemoryRetryTimer;
        MemoryMappedFile mmf;


        public SharedMemoryReaderLegacy(string mmfName)
        {

            MMFName = mmfName;

            sharedMemoryRetryTimer = new System.Timers.Timer(1000);
            // The timer keeps firing every 1000 ms until a successful connect stops it.
            sharedMemoryRetryTimer.AutoReset = true;
            sharedMemoryRetryTimer.Elapsed += sharedMemoryRetryTimer_Elapsed;

            // Starts out disconnected with the timer idle, so Start must be called before any
            // connect attempt.
            Stop();
        }


        public void Start()
        {
            sharedMemoryRetryTimer.Start();
        }

        void sharedMemoryRetryTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ConnectToSharedMemory();
        }

        private bool ConnectToSharedMemory()
        {
            try
            {
                mmf = MemoryMappedFile.OpenExisting(MMFName);
                sharedMemoryRetryTimer.Stop();
                ConnectedAt = DateTime.Now;
                return true;
            }
            catch (System.IO.FileNotFoundException)
            {
                // Only a missing mapping (FileNotFoundException) is caught, and it leaves mmf
                // null; other exceptions propagate.
                mmf?.Dispose();
                mmf = null;
                return false;
            }
        }

        public void Stop()
        {
            mmf?.Dispose();
            mmf = null;

            sharedMemoryRetryTimer.Stop();
        }


        public T Data()
        {

            // mmf is null whenever no mapping is connected.
            return ReadMemoryMappedFile(mmf);

        }

        public void Dispose()
        {
            Stop();
        }
    }
}
