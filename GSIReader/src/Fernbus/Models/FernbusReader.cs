/*
 * Polls the Fernbus API on a timer and keeps the latest combined result in LatestData. Each tick
 * stops the timer while it fetches mission, player, vehicle and world. It then restarts the timer
 * only if the reader is still running. Success switches to a 15 ms interval, and any failure
 * clears LatestData and falls back to 5 s.
 */
using GSIReader.Fernbus.Models.CurrentVehicle;
using Log = TaltaZa.WoteverLog;

using System;
using System.Timers;
using TaltaZa;

namespace GSIReader.Fernbus.Models
{
    public class FernbusReader : IDisposable
    {
        private Timer PollTimer;
        /// <summary>
        /// On success the same instance is updated field by field; on failure it is set to null.
        /// </summary>
        public FernbusWrap LatestData = new FernbusWrap();
        private object lockObj = new object();
        /// <summary>
        /// runLock keeps the running flag and the timer state in step, so a tick finishing after
        /// Stop cannot restart the timer.
        /// </summary>
        private readonly object runLock = new object();
        private bool running;

        public FernbusReader()
        {
            PollTimer = new Timer(5000);
            PollTimer.Elapsed += PollTimer_Elapsed;            
        }

        public void Dispose()
        {
            PollTimer.Stop();
            PollTimer.Dispose();
        }

        public void Start()
        {
            lock (runLock)
            {
                running = true;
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

        private void PollTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            PollTimer.Stop();
            lock (lockObj)
            {
                try
                {
                    PollTimer.Interval = 15;
                    // After a failure LatestData is null, so the next success starts from a new
                    // FernbusWrap.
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
                    PollTimer.Interval = 5000;
                    LatestData = null;
                }

            }
            lock (runLock)
            {
                if (running)
                    PollTimer.Start();
            }
        }

        public static double Distance(Location a, Location b)
        {
            return Math.Sqrt(Math.Pow((b.X - a.X), 2) + Math.Pow((b.Y - a.Y), 2) + Math.Pow((b.Z - a.Z), 2));
        }
    }
}
