/*
 * Feeds Falcon BMS flight data into motion feedback, with smoothed orientation only. The
 * TimedFalconReader is started in the constructor. IsGameRunning fetches its current FlightData
 * into the flightData field, which GetNewRawData then returns, so the running check must come
 * before each raw read. PreParseData converts yaw, pitch and roll from radians to degrees, pushes
 * them into three wrapping interpolators stamped with the packet's ElapsedMs, and stores their
 * extrapolated values for the orientation overrides. The acceleration, RPM, throttle and oil
 * channels report 0.
 */
using F4SharedMem;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Net.NetworkInformation;

namespace GSIReader.FalconBMS
{
    public class FalconBMSManager : SimpleGameManagerBase<FlightData, TimedFalconReader>
    {
        private DateTime lastActivity = DateTime.UtcNow;

        private bool exit = false;
        private double heave;

        FlightData flightData;
        private double yaw;
        private double pitch;
        private double roll;

        protected override int GD_MaxGears()
        {
            return 0;
        }

        /// <summary>
        /// One interpolator per axis, all wrapping at ±180°. A heading that crosses 180° is treated
        /// as a small step rather than a 360° jump.
        /// </summary>
        private readonly RealtimeInterpolator _yaw = new RealtimeInterpolator(isWrappingAngle: true);
        private readonly RealtimeInterpolator _pitch = new RealtimeInterpolator(isWrappingAngle: true);
        private readonly RealtimeInterpolator _roll = new RealtimeInterpolator(isWrappingAngle: true);

        public FalconBMSManager()
        {
            datareader = new TimedFalconReader();
            datareader.Start();
        }

        protected override FeedbackData GD_FeedbackData()
        {
            return new FeedbackData()
            {
                DefaultMaxSpeed = 150
            };
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities()
            {
                RPM = true,
                Speed = true,
                LocalVelocity = false,
                Pitch = true,
                Roll = true,
                Yaw = true,
                Heave = true,
                Sway = true,
                Surge = true,
                MotionNotes = "War Thunder telemetry does not provide accurate motion data. Effects are limited to planes and data might be missing for some of them."
            };
        }

        [NotAvailable]
        protected override double? GD_AccelerationSway()
        {
            return 0;
        }

        [NotAvailable]
        protected override double? GD_AccelerationHeave()
        {
            return 0;
        }

        [NotAvailable]
        protected override double? GD_AccelerationSurge()
        {
            return 0;
        }

        protected override double GD_OrientationPitch()
        {
            // Pitch and yaw are reported with inverted sign; roll is passed through unchanged.
            return -pitch;
        }

        [NotAvailable]
        protected override double GD_OrientationRoll()
        {
            return roll;
        }

        [NotAvailable]
        protected override double GD_OrientationYaw()
        {
            return -yaw;
        }

        [NotAvailable]
        protected override bool IsGameInMenus()
        {
            return false;
        }

        [NotAvailable]
        protected override double GD_OilPressure()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_OilTemperature()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_Throttle()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_Rpms()
        {
            return 0;
        }

        protected override double GD_MaxRpm()
        {
            return 0;
        }

        protected override string GD_CarModel()
        {
            // Uses the raw vehicleACD value as the model name.
            return NewData.Raw.vehicleACD.ToString();
        }

        public override void Exit()
        {
            exit = true;
        }

        public override FlightData GetDataSample()
        {
            return new FlightData();
        }

        public override bool IsGameInRace()
        {
            return true;
        }
        protected override FlightData GetNewRawData()
        {
            return flightData;
        }

        protected override bool IsGamePaused()
        {
            return false;
        }

        protected override bool IsGameRunning()
        {
            // Caches the sample for GetNewRawData. The game counts as running only when data is
            // present and the flight is not ended, paused or ejecting.
            flightData = this.datareader.GetCurrentData();
            if (flightData == null) return false;
            return !flightData.IntellivibeData.IsEndFlight && !flightData.IntellivibeData.IsPaused && !flightData.IntellivibeData.IsEjecting;
        }
        protected override void PreParseData()
        {
            var src = NewData.Raw; 

            // ElapsedMs is converted to seconds so that the interpolator slopes come out in
            // degrees per second.
            double tSeconds = src.ElapsedMs / 1000.0;

            _yaw.PushSample(tSeconds, GeometryUtilities.RadianToDegree(src.yaw));
            _pitch.PushSample(tSeconds, GeometryUtilities.RadianToDegree(src.pitch));
            _roll.PushSample(tSeconds, GeometryUtilities.RadianToDegree(src.roll));

            // Evaluated right after pushing, so each value is extrapolated from the newest sample
            // by the wall-clock time since it arrived, capped at 0.05 s.
            yaw = _yaw.Evaluate();
            pitch = _pitch.Evaluate();
            roll = _roll.Evaluate();
        }
    }
}
