/*
 * Reads WRC telemetry from a named shared-memory block, which the constructor opens and starts
 * reading. GetNewRawData returns the reader's current sample, and Exit disposes the reader. Speed,
 * RPM and gear are converted from raw fields, and per-wheel feedback compares the newest and
 * previous samples. In-race state is inferred from whether the sample's sequence number keeps
 * changing. WRC10Manager reuses everything unchanged.
 */
using GameReaderCommon;
using System;
using System.Linq;

namespace GSIReader.WRC
{
    public class WRCManager : SimpleGameManagerBase<WrcTelemetry, SharedMemoryReader<WrcTelemetry>>
    {
        /// <summary>
        /// These hold the last sequence number seen and the time it changed. They start at
        /// DateTime.MinValue and 0, so a sequence number that stays 0 never counts as in race.
        /// </summary>
        DateTime lastchange;
        uint lastvalue;
        public WRCManager()
        {
            datareader = new SharedMemoryReader<WrcTelemetry>("Local\\WRC-8wSotWzFKAhBlbW10ZJBKaWMdWszbBXg");
            datareader.Start();
        }
        public override void Exit()
        {
            datareader.Dispose();
        }
        /// <summary>
        /// The acceleration components are passed through as sent, with indices 0, 1 and 2 used for
        /// sway, heave and surge.
        /// </summary>
        [NotAvailable]
        protected override double? GD_AccelerationSway()
        {
            return NewData.Raw.acceleration[ 0];
        }

        [NotAvailable]
        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.acceleration[1];
        }

        [NotAvailable]
        protected override double? GD_AccelerationSurge()
        {
            return NewData.Raw.acceleration[2];
        }
        protected override double GD_OrientationPitch()
        {
            return 0;
        }

        protected override double GD_OrientationRoll()
        {
            return 0;
        }

        protected override double GD_OrientationYaw()
        {
            return 0;
        }

        /// <summary>
        /// Raw RPM fields are scaled by 10: 750 becomes 7500.
        /// </summary>
        protected override double GD_MaxRpm()
        {
            return NewData.Raw.engine_max_rpm*10;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.engine_rpm*10;
        }

        protected override double GD_SpeedKmh()
        {
            // Speed is the magnitude of the velocity vector times 3.6: (3, 4, 0) gives 5, then 18
            // km/h.
            return Math.Sqrt(NewData.Raw.velocity.Sum(i=>i*i))*3.6;
        }

        protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
           return new Feedback.FeedbackCapabilities {Gear=true,RPM=true,Speed=true,SuspensionVelocity=true,WheelsRPS=true,Sway=true};
        }

        protected override Feedback.FeedbackData GD_FeedbackData()
        {
            var fd=new Feedback.FeedbackData { DefaultMaxSpeed=100 };
            // Requires both samples, a speed above 0 and distinct packet times, so a repeated
            // timestamp never reaches the division; otherwise the default data with
            // DefaultMaxSpeed 100 is returned.
            if (data.NewData!=null && data.OldData!=null && data.NewData.SpeedKmh>0 && (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds != 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Change in suspension position divided by the packet interval in seconds;
                    // equal packet times are skipped above.
                    fd.SuspensionVelocity[i] = (NewData.Raw.suspension_position[i] - OldData.Raw.suspension_position[i]) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    fd.WheelRPS[i] = (NewData.Raw.unknown[i]);
                }
            }
            return fd;
        }
        protected override string GD_Gear() {
            // The raw gear is shifted down by one first: raw 1 gives "N", raw 0 gives -1 which is
            // "R", and raw 4 gives "3".
            return GetGear(NewData.Raw.gear - 1);
        }
        public string GetGear(int gear)
        {
            if (gear == 0)
                return "N";
            // Both -1 and 10 show as "R", so a raw gear of 11 also reads as reverse.
            if ((gear == -1) || (gear == 10))
                return "R";

            return gear.ToString();
         }
        public override WrcTelemetry GetDataSample()
        {
            object o=new WrcTelemetry();
               // The sample is boxed into an object because the helper fills it through a ref
               // object parameter; the filled box is then cast back.
               SharedMemoryHelper.FillSharedMemory(ref o);
               return (WrcTelemetry)o;
        }

        public override bool IsGameInRace()
        {
            // Sometimes the sequence number gets "stuck" - but doesn't mean that it is in race.
            if (NewData.Raw.sequence_number != lastvalue)
            {
                lastchange = DateTime.Now;
                lastvalue = NewData.Raw.sequence_number;
            }
            // In race only while the sequence number has changed within the last second.
            return (DateTime.Now - lastchange).TotalSeconds < 1;
        }

        protected override WrcTelemetry GetNewRawData()
        {
            return datareader.Data(); 
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
                return false;
         }

        protected override bool IsGameRunning()
        {
            return datareader.IsRunning;
        }

        protected override void PreParseData()
        {
        }
    }
    public class WRC10Manager : WRCManager
    {
    }
}
