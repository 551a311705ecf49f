/*
 * Polls the Fernbus local server on a timer and keeps the latest combined snapshot in LatestData.
 * Start enables the timer. Each tick fetches mission, player, vehicle and world in turn, stamps
 * FrameTime, and re-arms with a 15 ms interval. On any failure it sets LatestData to null and
 * backs off to 5000 ms. runLock guards the running flag, so Stop and Dispose keep a finished tick
 * from restarting the timer. lockObj serializes the fetch itself.
 */
using GSIReader.Fernbus.Models;
using GSIReader.Fernbus.Models.CurrentVehicle;
using System;

namespace GSIReader.Fernbus.Models
{
    public class FernbusReader : IDisposable
    {
        System.Timers.Timer PollTimer;
        public void Dispose()
        {
            lock (runLock)
                running = false;
            PollTimer.Stop();
            PollTimer.Dispose();
        }

        public FernbusReader()
        {
            // The first tick comes 5000 ms after Start.
            PollTimer = new System.Timers.Timer(5000);
            PollTimer.Elapsed += PollTimer_Elapsed;
        }
        public FernbusWrap LatestData = new FernbusWrap();

        object lockObj = new object();
        readonly object runLock = new object();
        bool running;
        private void PollTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopped during a poll so slow requests never overlap; it is restarted after the lock
            // is released, unless Stop or Dispose ran meanwhile.
            PollTimer.Stop();

            lock (lockObj)
            {
                try
                {
                    // A successful poll switches to fast 15 ms polling.
                    PollTimer.Interval = 15;
                    // The existing object is reused, so its fields are reassigned in place. After
                    // a failure it is null, and a fresh object is created.
                    var data = LatestData ?? new FernbusWrap();
                    data.Mission = FernbusHelper.GetMission();
                    data.Player = FernbusHelper.GetPlayer();
                    data.Vehicle = FernbusHelper.GetVehicle();
                    data.World = FernbusHelper.GetWorld();
                    data.FrameTime = DateTime.Now;
                    LatestData = data;
                    
                }
                catch
                {
                    // Any failing request backs off to 5 s and clears LatestData, which
                    // FernbusManager.IsGameRunning reads as not running.
                    PollTimer.Interval = 5000;
                    LatestData = null;
                }
            }
            lock (runLock)
            {
                // Restarts only if running is still set, so a Stop or Dispose during the fetch
                // wins.
                if (running)
                    PollTimer.Start();
            }
        }

        public void Start()
        {
            lock (runLock)
            {
                running = true;
                // Setting Enabled to true starts the timer.
                PollTimer.Enabled = true;
            }
        }

        public void Stop()
        {
            lock (runLock)
            {
                running = false;
                PollTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Euclidean distance in 3D; for example, (0,0,0) to (3,4,0) gives 5.
        /// </summary>
        public static double Distance(Location a, Location b)
        {
            return Math.Sqrt(Math.Pow((b.X - a.X), 2) + Math.Pow((b.Y - a.Y), 2) + Math.Pow((b.Z - a.Z), 2));
        }
    }
}
