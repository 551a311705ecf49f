/*
 * Maps KartKraft telemetry to common game data. The packet's Motion, Dash, Session and
 * VehicleConfig sections can each be null, so every getter falls back to a default value.
 * GetNewReader creates a reader for a given port, and the constructor leaves datareader unset.
 * Feedback reports rumble for wheels on rough surfaces. Pause is inferred by IsGamePaused, which
 * watches whether the packet timestamp keeps changing and keeps its state in two fields.
 */
using GameReaderCommon;
using KartKraft;
using System;

namespace GSIReader.KartCraft.KartKraft
{
    public class KartKraftManager : SimpleGameManagerBase<KartKraftData, KartKraftReader>, IUDPGame
    {
        /// <summary>
        /// Used only by IsGamePaused. lastActivity starts at DateTime.MinValue and oldTimeStamp at
        /// 0, so pause is reported until a timestamp other than 0 is seen.
        /// </summary>
        private DateTime lastActivity;
        private double oldTimeStamp;

        public KartKraftManager() : base()
        {
        }

        public IDisposable GetNewReader(int port)
        {
            return new KartKraftReader(port);
        }

        protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new Feedback.FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                RPM = true,
                Speed = true,
                YawPitchRoll = true,
                Coordinates = true,
                WheelsRumble = true,
                Sway = true
            };
        }

        protected override Feedback.FeedbackData GD_FeedbackData()
        {
            // Motion must be non-null because the rumble loop dereferences it.
            bool test = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null && NewData.Raw.Motion != null;
            Feedback.FeedbackData results = new Feedback.FeedbackData()
            {
                DefaultMaxSpeed = 30
            };

            if (test)
            {
                // Kerb, grass, gravel and sand give a rumble of 1 and any other surface gives 0.
                // The loop reads the first four entries of WheelsArray.
                for (int i = 0; i < 4; i++)
                    results.WheelRumble[i] = (NewData.Raw.Motion.WheelsArray[i].Surface == Surface.Kerb || NewData.Raw.Motion.WheelsArray[i].Surface == Surface.Grass || NewData.Raw.Motion.WheelsArray[i].Surface == Surface.Gravel || NewData.Raw.Motion.WheelsArray[i].Surface == Surface.Sand) ? 1 : 0;
            }

            return results;
        }

        public override void Exit()
        {
            datareader.Dispose();
        }

        protected override double GD_OrientationPitch() => NewData.Raw.Motion?.Pitch ?? default;
        protected override double GD_OrientationRoll() => NewData.Raw.Motion?.Roll ?? default;
        protected override double GD_OrientationYaw() => NewData.Raw.Motion?.Yaw ?? default;

        /// <summary>
        /// Each acceleration is negated; when Motion is null, the null-coalescing fallback gives
        /// the default instead.
        /// </summary>
        protected override double? GD_AccelerationSway() => -NewData.Raw.Motion?.AccelerationY ?? default;
        protected override double? GD_AccelerationHeave() => -NewData.Raw.Motion?.AccelerationZ ?? default;
        protected override double? GD_AccelerationSurge() => -NewData.Raw.Motion?.AccelerationX ?? default;

        /// <summary>
        /// Speed is multiplied by 3.6, so 10 gives 36.
        /// </summary>
        protected override double GD_SpeedKmh() => (NewData.Raw.Dash?.Speed ?? default) * 3.6;

        /// <summary>
        /// A public static mapping: 0 gives "N", -1 gives "R", and any other value its number.
        /// </summary>
        public static string GetGear(int gear) => gear switch
        {
            0 => "N",
            -1 => "R",
            _ => $"{gear}"
        };

        protected override string GD_Gear() => GetGear(NewData.Raw.Dash?.Gear ?? default);

        protected override double GD_Rpms() => NewData.Raw.Dash?.Rpm ?? default;

        /// <summary>
        /// Inputs are multiplied by 100, so 0.5 gives 50.
        /// </summary>
        protected override double GD_Brake() => (NewData.Raw.Dash?.Brake ?? default) * 100;
        protected override double GD_Throttle() => (NewData.Raw.Dash?.Throttle ?? default) * 100;
        [NotAvailable]
        protected override double GD_Clutch() => 0;

        protected override int GD_Position() => NewData.Raw.Dash?.Pos ?? default;

        protected override TimeSpan GD_BestLapTime() => TimeSpanFromSeconds(NewData.Raw.Dash?.BestLap ?? default);
        protected override TimeSpan GD_SessionTimeLeft() => TimeSpanFromSeconds(NewData.Raw.Session?.TimeLeft ?? default);

        protected override int GD_TotalLaps() => NewData.Raw.Session?.TotalLaps ?? default;
        [NotAvailable]
        protected override double GD_MaxRpm() => NewData.Raw.VehicleConfig?.RpmMax ?? default;

        protected override TimeSpan GD_CurrentLapTime() => TimeSpanFromSeconds(NewData.Raw.Dash?.CurrentLap ?? default);

        protected override int GD_CompletedLaps() => NewData.Raw.Dash?.LapCount ?? default;

        protected override TimeSpan GD_LastLapTime() => TimeSpanFromSeconds(NewData.Raw.Dash?.LastLap ?? default);


        /// <summary>
        /// The sample fills only Motion and Dash, leaving Session and VehicleConfig unset.
        /// </summary>
        public override KartKraftData GetDataSample()
        {
            return new KartKraftData
            {
                Motion = new KKMotion(),
                Dash = new KKDash()
            };
        }

        /// <summary>
        /// The game counts as in race whenever the reader is running.
        /// </summary>
        public override bool IsGameInRace()
        {
            return datareader.IsRunning;
        }

        protected override KartKraftData GetNewRawData()
        {
            return datareader.LatestData;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            // Each call records the current time if the timestamp has changed since the previous
            // call. Pause is reported once more than 2 seconds pass without a change, so a
            // timestamp frozen 2.5 s ago returns true.
            if (datareader.LatestData.Timestamp != oldTimeStamp)
                lastActivity = DateTime.Now;
            oldTimeStamp = datareader.LatestData.Timestamp;
            return ((DateTime.Now - lastActivity).TotalSeconds > 2);
        }

        protected override bool IsGameRunning()
        {
            return datareader.IsRunning;
        }

        protected override void PreParseData()
        {
            return;
        }
    }
}
