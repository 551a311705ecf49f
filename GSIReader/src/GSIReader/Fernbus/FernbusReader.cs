/*
 * FernbusWrap bundles one poll's Vehicle, World, Player and Mission with the time they were
 * fetched. FernbusReader fills it from FernbusHelper on a System.Timers.Timer. The first poll
 * comes after 5 s; polls then run every 15 ms while requests succeed and fall back to 5 s after a
 * failure, during which LatestData is null.
 */
using System;
using System.Timers;
using GSIReader.Fernbus.Models.CurrentVehicle;


namespace GSIReader.Fernbus
{
    public class FernbusWrap
    {
        public Vehicle Vehicle;
        public World World;
        public Player Player;
        public Mission Mission;
        public DateTime FrameTime { get; internal set; }

        /// <summary>Creates a new object that is a copy of the current instance.</summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public FernbusWrap Clone() => MemberwiseClone() as FernbusWrap;
    }
}

namespace GSIReader.Fernbus.Models
{
    public class FernbusReader : IDisposable
    {
        private Timer PollTimer;

        /// <summary>
        /// The poll handler replaces this or sets it to null under lockObj, but it is read without
        /// the lock. The same wrapper object is reused across successful polls, with its fields
        /// replaced one after another.
        /// </summary>
        public FernbusWrap LatestData = new FernbusWrap();

        private object lockObj = new object();

        private bool running;

        public FernbusReader()
        {
            PollTimer = new Timer(5000);
            PollTimer.Elapsed += PollTimer_Elapsed;
        }

        public void Dispose()
        {
            lock (lockObj)
            {
                running = false;
                PollTimer.Stop();
                PollTimer.Dispose();
            }
        }

        public void Start()
        {
            lock (lockObj)
            {
                running = true;
                PollTimer.Enabled = true;
            }
        }

        public void Stop()
        {
            lock (lockObj)
            {
                running = false;
                PollTimer.Enabled = false;
            }
        }

        private void PollTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping first keeps a slow poll from overlapping the next tick, since timer events
            // run on pool threads.
            PollTimer.Stop();
            
            lock (lockObj)
            {
                try
                {
                    PollTimer.Interval = 15;
                    // After a failure LatestData is null, so a fresh wrapper is created.
                    var wrapper = LatestData ?? new FernbusWrap();
                    wrapper.Mission = FernbusHelper.GetMission();
                    wrapper.Player = FernbusHelper.GetPlayer();
                    wrapper.Vehicle = FernbusHelper.GetVehicle();
                    wrapper.World = FernbusHelper.GetWorld();
                    wrapper.FrameTime = DateTime.Now;
                    LatestData = wrapper;
                }
                catch (Exception)
                {
                    PollTimer.Interval = 5000;
                    LatestData = null;
                }
            }

            // The timer restarts only if Stop or Dispose did not clear running during the poll.
            lock (lockObj)
            {
                if (running)
                    PollTimer.Start();
            }
        }

        public static double Distance(Location a, Location b)
        {
            return Math.Sqrt(Math.Pow(b.X - a.X, 2) + Math.Pow(b.Y - a.Y, 2) + Math.Pow(b.Z - a.Z, 2));
        }
    }
}
