/*
 * Reads rally telemetry from a named shared-memory block through a reader that the constructor
 * starts and Exit disposes. Getters turn raw fields into the common values: sign-adjusted
 * accelerations, RPM scaled by 10, speed from the velocity vector's length, and gear from an
 * offset index. Feedback data derives suspension velocities from the position change between the
 * previous and current samples. Being in a race is inferred from the sequence number having
 * changed within the last second.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Linq;
using Newtonsoft.Json;
using TaltaZa;

namespace GSIReader.WRC
{
    public class WRCManager : SimpleGameManagerBase<WrcTelemetry, SharedMemoryReaderLegacy<WrcTelemetry>>
    {
        public WRCManager()
        {
            // The mapping name has to match the one the game creates. Start is called before any
            // data is read.
            datareader = new SharedMemoryReaderLegacy<WrcTelemetry>("Local\\WRC-8wSotWzFKAhBlbW10ZJBKaWMdWszbBXg");
            datareader.Start();
        }

        public override void Exit()
        {
            datareader?.Dispose();
        }

        [NotAvailable]
        public override bool? GD_PushToPassActive()
        {
            return default;
        }

        protected override double? GD_AccelerationSway()
        {
            // Sway and surge take the raw X and Z values with the sign flipped; heave uses Y
            // unchanged.
            return -NewData.Raw.acceleration[0];
        }

        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.acceleration[1];
        }

        protected override double? GD_AccelerationSurge()
        {
            return -NewData.Raw.acceleration[2];
        }

        [NotAvailable]
        protected override double GD_OrientationPitch()
        {
            return 0d;
        }

        [NotAvailable]
        protected override double GD_OrientationRoll()
        {
            return 0d;
        }

        [NotAvailable]
        protected override double GD_OrientationYaw()
        {
            return 0d;
        }

        protected override double GD_MaxRpm()
        {
            // Raw values are scaled by 10, for example a raw 750 becomes 7500 rpm.
            return NewData.Raw.engine_max_rpm * 10;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.engine_rpm * 10;
        }

        protected override double GD_SpeedKmh()
        {
            // Speed is the velocity vector's length times 3.6 (m/s to km/h). For example (3, 4, 0)
            // gives 5 × 3.6 = 18 km/h.
            return Math.Sqrt(NewData.Raw.velocity.Sum((i) => { return i * i; })) * 3.6;
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities
            {
                Gear = true,
                RPM = true,
                Speed = true,
                SuspensionVelocity = true,
                WheelsRPS = true,
                Sway = true,
                Surge = true,
                Heave = true,
                GroundSpeed = true,
                LocalVelocity = false,
            };
        }

        protected override FeedbackData GD_FeedbackData()
        {
            var res = new FeedbackData
            {
                DefaultMaxSpeed = 100
            };
            // Needs two samples with different packet times; otherwise the velocities keep their
            // defaults.
            if (NewData != null && OldData != null && (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds != 0)
            {
                var dt = (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                for (var i = 0; i < 4; i++)
                {
                    // Change in position over the time between samples; for example a 0.01 change
                    // over 0.02 s gives 0.5 per second. Equal packet times give 0.
                    res.SuspensionVelocity[i] = dt != 0 ? (NewData.Raw.suspension_position[i] - OldData.Raw.suspension_position[i]) / dt : 0;
                    res.SuspensionVelocityMs[i] = res.SuspensionVelocity[i];
                    // Wheel speeds are copied straight from the first four raw entries, so that
                    // array and suspension_position need at least four elements.
                    res.WheelRPS[i] = NewData.Raw.unknown[i];
                }
            }
            return res;
        }

        [NotAvailable]
        protected override double? GD_GroundSpeedKmH()
        {
            return FeedbackData.ToSpeed(NewData.Raw.velocity) * 3.6;
        }

        protected override string GD_Gear()
        {
            // The raw gear is shifted down by one before mapping. Raw 1 → 0 → "N", raw 0 → -1 →
            // "R", raw 11 → 10 → "R", raw 4 → "3".
            return GetGear(NewData.Raw.gear - 1);
        }

        public string GetGear(int gear)
        {
            if (gear == 0) return "N";
            if (gear == -1 || gear == 10) return "R";
            return gear.ToString();
        }

        public override WrcTelemetry GetDataSample()
        {
            // The sample is boxed so it can be passed by ref as an object, then unboxed for the
            // return.
            object res = new WrcTelemetry();
            SharedMemoryHelper.FillSharedMemory(ref res);
            return (WrcTelemetry)res;
        }

        /// <summary>
        /// Time of the last seen sequence-number change, and that number. Both are used only by
        /// IsGameInRace.
        /// </summary>
        private DateTime lastchange;
        private uint lastvalue;

        public override bool IsGameInRace()
        {
            if (NewData.Raw.sequence_number != lastvalue)
            {
                lastchange = DateTime.Now;
                lastvalue = NewData.Raw.sequence_number;
            }
            // Returns true while the sequence number changed less than one second ago. If it stays
            // frozen for 1.2 s the result is false, and a sequence stuck at 0 from the start never
            // counts as in race.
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
            // Running state comes straight from the shared-memory reader.
            return datareader.IsRunning;
        }

        protected override void PreParseData()
        {
        }
    }
}
