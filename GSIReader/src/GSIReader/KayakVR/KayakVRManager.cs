/*
 * Adapts Kayak VR telemetry to the generic game manager base class. A reader created for a UDP
 * port holds the latest telemetry sample, and the manager maps that sample's raw speed and
 * orientation onto the base class's speed and motion hooks. Running and paused state come straight
 * from the reader, while race and menu state are fixed values. The reader is disposed in Exit.
 */
using System;
using GameReaderCommon;
using Newtonsoft.Json;
using System.IO.Compression;
using GSIReader.ProjectMotorRacing.Marshaller;
using GSIReader.ProjectMotorRacing.Models;
using GSIReader.KayakVR.Models;
using static SimHub.Logging;
using GameReaderCommon.Feedback;
using GameReaderCommon.UDP;

namespace GSIReader.KayakVR
{
    [GameReaderCommon.GameInstallManager(typeof(KayakVRInstallManager))]
    public class KayakVRManager : SimpleGameManagerBase<KayakVRTelemetry, KayakVRReader>, IUDPGame
    {
        /// <summary>
        /// Creates a reader bound to the given UDP port and exposes it only as IDisposable.
        /// </summary>
        public IDisposable GetNewReader(int port)
        {
            return new KayakVRReader(port);
        }

        protected override double GD_SpeedKmh()
        {
            // Raw speed is divided by 100 before converting m/s to km/h; e.g. 500 gives 500 * 3.6
            // / 100 = 18 km/h.
            return data.GameNewData.Raw.speed * 3.6 / 100;
        }


        protected override double? GD_GroundSpeedKmH()
        {
            // Uses the same scaling as GD_SpeedKmh, so speed and ground speed always report the
            // same value.
            return data.GameNewData.Raw.speed * 3.6 / 100;
        }
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            // Only Speed, Yaw, Pitch and Roll are flagged as available, matching the hooks this
            // manager fills in.
            return new FeedbackCapabilities
            {
                Brake = false,
                Gear = false,
                GearGrinding = false,
                RPM = false,
                WheelsRumble = false,
                Speed = true,
                SuspensionVelocity = false,
                WheelsSlip = false,
                WheelsRPS = false,
                WheelsSpeed = false,

                Yaw = true,
                Pitch = true,
                Roll = true,
                Sway = false,
                Surge = false,
                Heave = false,
                LocalVelocity = false,
                PitchChangeVelocity = false,
                RollChangeVelocity = false,
                YawChangeVelocity = false,
                FlightGroundContactsCount = false,
                FlightIsOnGround = false,
                MotionNotes = "Kayak VR only provide Pitch, Roll and Yaw."
            };
        }
        protected override FeedbackData GD_FeedbackData()
        {
            // Computed but not used in the returned data.
            bool running = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;
            // Only DefaultMaxSpeed is set, to 5; every other feedback field keeps its default.
            return new FeedbackData
            {
                DefaultMaxSpeed = 5,
            };
        }

        public KayakVRManager() : base()
        {
            
        }

        public override void Exit()
        {
            // The null-conditional call lets Exit run even if no reader was ever created.
            datareader?.Dispose();
        }

        protected override double GD_OrientationPitch()
        {
            // Orientation values are passed through unscaled, unlike speed, which is divided by
            // 100.
            return NewData.Raw.pitch;
        }
        protected override double GD_OrientationRoll()
        {
            return NewData.Raw.roll;
        }

        protected override double GD_OrientationYaw()
        {
            return NewData.Raw.yaw;
        }

        public override KayakVRTelemetry GetDataSample()
        {
            return new KayakVRTelemetry();
        }

        /// <summary>
        /// No menu or race state arrives from this game, so it is always treated as in race and
        /// never in menus.
        /// </summary>
        public override bool IsGameInRace()
        {
            return true;
        }

        protected override KayakVRTelemetry GetNewRawData()
        {
            // Returns whatever sample the reader currently holds, without any conversion here.
            return datareader.LatestData;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            // Pause state is decided entirely by the reader.
            return datareader.IsPaused;
        }

        protected override bool IsGameRunning()
        {
            return datareader.IsRunning;
        }

        /// <summary>
        /// No preparation is needed before parsing, since every value is read directly from the raw
        /// sample.
        /// </summary>
        protected override void PreParseData()
        {
           
        }
    }
}
