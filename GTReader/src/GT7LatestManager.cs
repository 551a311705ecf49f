using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Runtime.InteropServices;

namespace GTReader
{
    /// <summary>
    /// Gran Turismo 7 over UDP in the latest packet format ('C' heartbeat): GT7LatestReader
    /// receives and decrypts the packets (GT7LatestDecrypt); this maps them on the game data. The
    /// same mapping as GT7Manager, plus what the newer formats add: the game's own sway, heave and
    /// surge, and the surface under each wheel (kerbs).
    /// </summary>
    public class GT7LatestManager : SimpleGameManagerBase<GT7LatestPacket, GT7LatestReader>, IUDPGame, ITargetIPGame
    {
        /// <summary>
        /// Read only when GetNewReader creates the reader.
        /// </summary>
        public IPAddress TargetIP { get; set; }

        /// <summary>Heartbeat byte sent to the console, which picks the packet format it answers with.</summary>
        protected virtual GT7PollVersion PollVersion => GT7PollVersion.VersionC;

        /// <summary>
        /// Heartbeats go to port 33739 (the console's), as for GT7Manager.
        /// </summary>
        public virtual IDisposable GetNewReader(int port) => datareader = new GT7LatestReader(port, 33739, PollVersion, TargetIP);

        /// <summary>Formats from 'B' on carry the game's own motion values.</summary>
        private bool HasGameMotion => NewData.Raw.detectedPacketVersion != null && NewData.Raw.detectedPacketVersion != "A";

        protected override bool GD_MapAllowed() => true;

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities
            {
                Brake = true,
                Gear = true,
                GearGrinding = false,
                RPM = true,
                WheelsRumble = false,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = false,
                WheelsRPS = true,
                WheelsSpeed = true,
                Yaw = true,
                Pitch = true,
                Roll = true,
                SuspensionPosition = false,
                Sway = true,
                Surge = true,
                Heave = true,
                TCActive = true,
                GroundSpeed = true,
                LocalVelocity = true
            };
        }

        /// <summary>
        /// TC counts as active only while the TCSActive flag is set.
        /// </summary>
        protected override int GD_TCActive() => NewData.Raw.Flags.HasFlag(GTFlags.TCSActive) ? 1 : 0;

        /// <summary>
        /// The 3.6 factor turns the speed of the velocity vector from m/s to km/h, so 10 m/s gives
        /// 36 km/h.
        /// </summary>
        protected override double? GD_GroundSpeedKmH() => FeedbackData.ToSpeed(NewData.Raw.Velocity.X, NewData.Raw.Velocity.Y, NewData.Raw.Velocity.Z) * 3.6;

        protected override FeedbackData GD_FeedbackData()
        {
            // Suspension velocity needs the previous packet, so feedback is filled only once old
            // data exists.
            bool isAlive = data.GameRunning && data.GameOldData != null;

            var myfdata = new FeedbackData
            {
                DefaultMaxSpeed = 150
            };

            // When not alive, only DefaultMaxSpeed is set.
            if (isAlive)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Height change over packet time, or 0 when both packets share a time, which
                    // avoids a division by zero. A 0.002 change over 1/60 s gives 0.12 per second.
                    myfdata.SuspensionVelocity[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (NewData.Raw.Tire_SusHeight[i] - OldData.Raw.Tire_SusHeight[i]) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    // The same value as SuspensionVelocity.
                    myfdata.SuspensionVelocityMs[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (NewData.Raw.Tire_SusHeight[i] - OldData.Raw.Tire_SusHeight[i]) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    myfdata.WheelRPS[i] = NewData.Raw.Wheel_RevPerSecond[i];
                    myfdata.WheelSpeed[i] = NewData.Raw.Wheel_Speed[i];
                    // Surface types exist only from format 'C' on, and only once the array is
                    // filled.
                    if (NewData.Raw.HasPacketC() && NewData.Raw.surfaceType != null)
                    {
                        myfdata.WheelsOnKerbs[i] = NewData.Raw.surfaceType[i] == SurfaceTypeID.CurbKerb;
                    }
                }

                var lv = NewData.Raw.LocalVelocity;
                // The game's axes are reordered and two of them negated: forward is -Z, sideways
                // X, vertical -Y.
                myfdata.LocalVelocity = new LocalVelocity(-lv.Z, lv.X, -lv.Y);
            }

            return myfdata;
        }

        protected override double[] GD_CarCoordinates() => new double[] { NewData.Raw.Position.X, NewData.Raw.Position.Y, NewData.Raw.Position.Z };

        protected override double GD_Fuel() => NewData.Raw.FuelRemaining;

        protected override double GD_MaxFuel() => NewData.Raw.FuelCapacity;

        protected override string GD_CarModel() => NewData.Raw.CarCode.ToString();

        protected override string GD_CarId() => NewData.Raw.CarCode.ToString();

        protected override double GD_OilTemperature() => NewData.Raw.OilTemperature;

        /// <summary>
        /// 0–255 byte to percent; 128 gives about 50.2. Brake and clutch below scale the same way.
        /// </summary>
        protected override double GD_Throttle() => NewData.Raw.Throttle * 100d / 255d;

        protected override double GD_Brake() => NewData.Raw.Brake * 100d / 255d;

        protected override double GD_Clutch() => NewData.Raw.ClutchPedal * 100d / 255d;

        /// <summary>
        /// The game gives lap times in milliseconds.
        /// </summary>
        protected override TimeSpan GD_BestLapTime() => TimeSpan.FromMilliseconds(NewData.Raw.BestLapTime);

        protected override TimeSpan GD_LastLapTime() => TimeSpan.FromMilliseconds(NewData.Raw.LastLapTime);

        protected override TimeSpan GD_CurrentLapTime() => NewData.Raw.GuessedLapTime;

        public override void Exit()
        {
            datareader?.Dispose();
        }

        /// <summary>
        /// 25 m/s gives 90 km/h.
        /// </summary>
        protected override double GD_SpeedKmh() => NewData.Raw.SpeedMPS * 3.6;

        /// <summary>
        /// 1.5 gives 50 and 1.0 gives 0; values below 1 give negative boost.
        /// </summary>
        protected override double GD_Turbo() => (NewData.Raw.TurboBoost - 1d) * 100d;

        protected override double GD_TyreTemperatureFrontLeft() => NewData.Raw.Tire_SurfaceTemperature[0];

        protected override double GD_TyreTemperatureFrontRight() => NewData.Raw.Tire_SurfaceTemperature[1];

        protected override double GD_TyreTemperatureRearLeft() => NewData.Raw.Tire_SurfaceTemperature[2];

        protected override double GD_TyreTemperatureRearRight() => NewData.Raw.Tire_SurfaceTemperature[3];

        /// <summary>
        /// LapCount counts the lap being driven, so 3 gives 2 completed laps; 0 gives -1.
        /// </summary>
        protected override int GD_CompletedLaps() => NewData.Raw.LapCount - 1;

        protected override int GD_TotalLaps() => NewData.Raw.LapsInRace;

        /// <summary>
        /// Never below 1, so a position of 0 is shown as 1.
        /// </summary>
        protected override int GD_Position() => Math.Max(1, (int)NewData.Raw.PreRaceStartPositionOrQualiPos);

        protected override double GD_Rpms() => NewData.Raw.EngineRPM;

        protected override string GD_Gear()
        {
            // Any value above 14 shows as neutral.
            if (NewData.Raw.CurrentGear > 14)
                return "N";
            // Gear value 0 shows as reverse.
            if (NewData.Raw.CurrentGear == 0)
                return "R";
            return NewData.Raw.CurrentGear.ToString();
        }

        protected override double GD_MaxRpm() => NewData.Raw.MaxAlertRPM;

        /// <summary>
        /// A packet of the struct's size with every byte zero.
        /// </summary>
        public override GT7LatestPacket GetDataSample() => GameReaderCommon.PacketUtilities.ConvertToPacket<GT7LatestPacket>(new byte[Marshal.SizeOf(typeof(GT7LatestPacket))]);

        /// <summary>
        /// In race only on track and not while loading or processing.
        /// </summary>
        public override bool IsGameInRace() => NewData.Raw.Flags.HasFlag(GTFlags.CarOnTrack) && !NewData.Raw.Flags.HasFlag(GTFlags.LoadingOrProcessing);

        protected override double GD_OrientationPitch() => NewData.Raw.LocalRotation.Pitch;

        /// <summary>
        /// Roll and yaw are negated while pitch is passed as is.
        /// </summary>
        protected override double GD_OrientationRoll() => -NewData.Raw.LocalRotation.Roll;

        protected override double GD_OrientationYaw() => -NewData.Raw.LocalRotation.Yaw;

        // Formats from 'B' on give the game's own accelerations (m/s²); format 'A' only allows
        // the velocity difference GT7LatestDecrypt works out (Y heave, Z surge, X sway).
        protected override double? GD_AccelerationHeave() => HasGameMotion ? NewData.Raw.heave : NewData.Raw.Acceleration.Y;

        protected override double? GD_AccelerationSurge() => HasGameMotion ? NewData.Raw.surge : NewData.Raw.Acceleration.Z;

        protected override double? GD_AccelerationSway() => HasGameMotion ? NewData.Raw.sway : NewData.Raw.Acceleration.X;

        protected override GT7LatestPacket GetNewRawData() => datareader.LatestData;

        /// <summary>
        /// This reader never reports being in menus.
        /// </summary>
        protected override bool IsGameInMenus() => false;

        /// <summary>
        /// Paused counts only on track and not while loading, the same test IsGameRunning uses.
        /// </summary>
        protected override bool IsGamePaused() => NewData.Raw.Flags.HasFlag(GTFlags.CarOnTrack) && NewData.Raw.Flags.HasFlag(GTFlags.Paused) && !NewData.Raw.Flags.HasFlag(GTFlags.LoadingOrProcessing);

        private Vector3 lastLocalVel;
        private Vector3 lastAngularVel;
        private float lastEngineRPM;
        private DateTime lastDataChange;

        /// <summary>
        /// As GT7Manager: running while packets arrive and, unless paused on track, the motion
        /// values changed within the last two seconds.
        /// </summary>
        protected override bool IsGameRunning()
        {
            if (datareader == null || !datareader.IsRunning)
                return false;

            var latest = datareader.LatestData;
            // Values freeze while paused on track, so this case must skip the two-second check
            // below or the game would read as stopped.
            if (latest.Flags.HasFlag(GTFlags.CarOnTrack) && latest.Flags.HasFlag(GTFlags.Paused) && !latest.Flags.HasFlag(GTFlags.LoadingOrProcessing))
                return true;

            // A change in any one of the three values restarts the two-second window.
            if (latest.LocalVelocity != lastLocalVel || latest.AngularVelocity != lastAngularVel || latest.EngineRPM != lastEngineRPM)
            {
                lastLocalVel = latest.LocalVelocity;
                lastAngularVel = latest.AngularVelocity;
                lastEngineRPM = latest.EngineRPM;
                lastDataChange = DateTime.UtcNow;
            }

            // Before the first change lastDataChange is DateTime.MinValue, so this is false until
            // values move.
            return (DateTime.UtcNow - lastDataChange).TotalSeconds < 2;
        }

        protected override void PreParseData()
        {
        }
    }

    /// <summary>
    /// GT7 in the legacy packet format ('A' heartbeat), for setups whose other applications only
    /// read that format.
    /// </summary>
    public class GT7LatestManagerLegacy : GT7LatestManager
    {
        /// <summary>
        /// Only the heartbeat differs; the mapping is inherited, and HasGameMotion falls back to
        /// the velocity differences for format 'A'.
        /// </summary>
        protected override GT7PollVersion PollVersion => GT7PollVersion.VersionA;
    }
}
