using GSIReader.Fernbus.Models;
using GSIReader.Fernbus.Models.CurrentVehicle;
using System;

namespace GSIReader.Fernbus.Models
{
    /// <summary>
    /// Polls the game on a timer thread and publishes each complete snapshot through LatestData.
    /// </summary>
    public class FernbusReader : IDisposable
    {
        System.Timers.Timer PollTimer;
        public void Dispose()
        {
            PollTimer.Stop();
            PollTimer.Dispose();
        }

        public FernbusReader()
        {
            PollTimer = new System.Timers.Timer(5000);
            PollTimer.Elapsed += PollTimer_Elapsed;
        }
        public FernbusWrap LatestData = new FernbusWrap();

        object lockObj = new object();
        private void PollTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopped during a poll so slow requests never overlap; it is restarted after the lock
            // is released.
            PollTimer.Stop();

            lock (lockObj)
            {
                try
                {
                    // While connected it polls every 15 ms. Any failure drops back to 5000 ms and
                    // clears LatestData, which the manager reads as not running.
                    PollTimer.Interval = 15;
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
            PollTimer.Start();
        }

        public void Start()
        {
            PollTimer.Enabled = true;
        }

        public void Stop()
        {
            PollTimer.Enabled = false;
        }

        public static double Distance(Location a, Location b)
        {
            return (double)Math.Sqrt(Math.Pow((b.X - a.X), 2) + Math.Pow((b.Y - a.Y), 2) + Math.Pow((b.Z - a.Z), 2));
        }
    }
}
