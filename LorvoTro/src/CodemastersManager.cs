using System;
using System.Collections.Generic;
using System.Net;
using System.Numerics;
using GameReaderCommon;
using GameReaderCommon.Feedback;

namespace LorvoTro
{
    /// <summary>
    /// Reader of the games that send the Codemasters motion datagram (TelemetryPacket): the older
    /// F1 titles, Dirt, Dirt Rally, GRID and the games that copy the format. largeBin marks the F1
    /// titles that send the long datagram with F1 gear numbering (0 = reverse, 1 = neutral) and
    /// plain rpm.
    /// </summary>
    public class CodemastersManager : CodemastersManagerBase<TelemetryPacket>
    {
        /// <summary>
        /// The flag is handed to every TelemetryReader the base class builds.
        /// </summary>
        public CodemastersManager(bool largeBin) : base(largeBin)
        {
        }

        /// <summary>
        /// This uses the same RPMRatio scaling as the current rpm in the base class, so max and
        /// current rpm stay on one scale for both gear numberings.
        /// </summary>
        protected override double GD_MaxRpm() => NewData.Raw.MaxRpm * datareader.RPMRatio(NewData.Raw.IsF1Gearing);

        protected override double GD_Fuel() => NewData.Raw.FuelInTank;

        protected override double GD_MaxFuel() => NewData.Raw.FuelCapacity;

        /// <summary>
        /// Fuel is computed only for the titles that leave the datagram's fuel capacity empty.
        /// </summary>
        public override bool GD_EmulateFuel() => !(NewData?.Raw?.FuelCapacity > 0);

        /// <summary>
        /// The cast truncates any fraction the float carries.
        /// </summary>
        protected override int GD_TotalLaps() => (int)NewData.Raw.TotalLaps;

        protected override int GD_Position() => (int)NewData.Raw.RacePosition;

        protected override TimeSpan GD_LastLapTime() => TimeSpanFromSeconds(NewData.Raw.PreviousLapTime);

        /// <summary>
        /// The datagram counts sectors from 0 and the result counts from 1, so 1 is the first
        /// sector and 0 stays free for "not available".
        /// </summary>
        protected override int GD_CurrentSectorIndex() => (int)NewData.Raw.Sector + 1;

        /// <summary>
        /// A time of 0 means the sector has not been timed yet, so it is reported as null rather
        /// than as a zero span.
        /// </summary>
        protected override TimeSpan? GD_Sector1Time() => NewData.Raw.TimeSector1 > 0 ? TimeSpan.FromSeconds(NewData.Raw.TimeSector1) : null;

        protected override TimeSpan? GD_Sector2Time() => NewData.Raw.TimeSector2 > 0 ? TimeSpan.FromSeconds(NewData.Raw.TimeSector2) : null;

        protected override double GD_TrackLength() => NewData.Raw.TrackLength;

        /// <summary>
        /// The datagram names no car: the car is told apart by its rev range.
        /// </summary>
        protected override string GD_CarModel() => NewData.Raw.MaxRpm > 0 ? "RPM-" + NewData.Raw.MaxRpm.ToString("0") : null;

        /// <summary>
        /// InPits of 1 counts only as pit lane; 2 or more counts as both in pit and in pit lane.
        /// </summary>
        protected override int GD_IsInPit() => NewData.Raw.InPits >= 2 ? 1 : 0;

        protected override int GD_IsInPitLane() => NewData.Raw.InPits >= 1 ? 1 : 0;

        /// <summary>
        /// Any nonzero DRS value counts as enabled.
        /// </summary>
        protected override int GD_DRSEnabled() => NewData.Raw.Drs > 0 ? 1 : 0;

        protected override int GD_TCLevel() => (int)NewData.Raw.TractionControl;

        protected override int GD_ABSLevel() => (int)NewData.Raw.AntiLockBrakes;

        protected override double GD_BrakeTemperatureFrontLeft() => NewData.Raw.BrakeTemperatureFrontLeft;

        protected override double GD_BrakeTemperatureFrontRight() => NewData.Raw.BrakeTemperatureFrontRight;

        protected override double GD_BrakeTemperatureRearLeft() => NewData.Raw.BrakeTemperatureRearLeft;

        protected override double GD_BrakeTemperatureRearRight() => NewData.Raw.BrakeTemperatureRearRight;

        protected override double GD_TyrePressureFrontLeft() => NewData.Raw.WheelPressureFrontLeft;

        protected override double GD_TyrePressureFrontRight() => NewData.Raw.WheelPressureFrontRight;

        protected override double GD_TyrePressureRearLeft() => NewData.Raw.WheelPressureRearLeft;

        protected override double GD_TyrePressureRearRight() => NewData.Raw.WheelPressureRearRight;
    }

    /// <summary>
    /// What every level of the Codemasters motion datagram carries, read the same way for both;
    /// what only the full datagram carries is read by CodemastersManager and reported here as not
    /// available.
    /// </summary>
    public abstract class CodemastersManagerBase<TPacket> : GameManagerBase<TPacket, TelemetryReader<TPacket>>, IUDPGame, IUDPForward
        where TPacket : TelemetryPacketExtradata1, new()
    {
        /// <summary>
        /// Standard gravity in m/s². The datagram gives acceleration in g, so 0.5 g becomes 4.903
        /// m/s².
        /// </summary>
        private const double Gravity = 9.80665;

        /// <summary>
        /// This is kept so that readers built later, on a port change or by GetNewReader, read the
        /// same datagram length.
        /// </summary>
        private readonly bool largeBin;

        public CodemastersManagerBase(bool largeBin)
        {
            this.largeBin = largeBin;
        }

        public override int UDPPort
        {
            get { return datareader.port; }
            // Setting the port replaces the reader rather than reconfiguring it.
            set
            {
                // The forward targets follow the reader across a port change.
                var forwards = new List<IPEndPoint>();
                // The reader is null on the first assignment, when there is nothing to dispose or
                // carry over.
                if (datareader != null)
                {
                    // The old reader is disposed before its replacement is built, and the forward
                    // targets are then taken from the disposed reader.
                    datareader.Dispose();
                    forwards = datareader.UDPForwardTargets;
                }
                datareader = new TelemetryReader<TPacket>(largeBin, value) { UDPForwardTargets = forwards };
            }
        }

        /// <summary>
        /// The returned reader is not kept in datareader and has no forward targets; the caller
        /// owns it and must dispose it.
        /// </summary>
        public IDisposable GetNewReader(int port)
        {
            return new TelemetryReader<TPacket>(largeBin, port);
        }

        public override void Exit()
        {
            // This tolerates a manager whose port was never set.
            datareader?.Dispose();
        }

        public override TPacket GetDataSample() => new TPacket();

        protected override TPacket GetNewRawData() => datareader.LatestData;

        protected override bool IsGameRunning() => datareader.IsRunning;

        protected override bool IsGamePaused() => datareader.IsPaused;

        /// <summary>
        /// The datagram carries no menu or session state, so the car is always taken to be racing
        /// and never in menus.
        /// </summary>
        protected override bool IsGameInMenus() => false;

        public override bool IsGameInRace() => true;

        /// <summary>
        /// There is nothing to prepare, because every value is read straight from the latest
        /// packet.
        /// </summary>
        protected override void PreParseData()
        {
        }

        /// <summary>
        /// The first level of the datagram carries no fuel: it is computed.
        /// </summary>
        public override bool GD_EmulateFuel() => true;

        /// <summary>
        /// The same set is returned whether contextual is true or false.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                RPM = true,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSpeed = true,
                GroundSpeed = true,
                Sway = true,
                Surge = true,
                HasTrackLength = true,
                HasTrackProgression = true,
            };
        }

        /// <summary>
        /// This returns an empty FeedbackData, never null, while the game is not running or no
        /// packet has arrived.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            var res = new FeedbackData();
            if (data.GameRunning && NewData?.Raw != null)
            {
                var raw = NewData.Raw;
                // FeedbackData wheel order: front left, front right, rear left, rear right.
                res.SuspensionVelocity = new double[] { raw.SuspensionVelocityFrontLeft, raw.SuspensionVelocityFrontRight, raw.SuspensionVelocityRearLeft, raw.SuspensionVelocityRearRight };
                res.SuspensionVelocityMs = new double[] { raw.SuspensionVelocityFrontLeft, raw.SuspensionVelocityFrontRight, raw.SuspensionVelocityRearLeft, raw.SuspensionVelocityRearRight };
                res.SuspensionPosition = new double[] { raw.SuspensionPositionFrontLeft, raw.SuspensionPositionFrontRight, raw.SuspensionPositionRearLeft, raw.SuspensionPositionRearRight };
                res.WheelSpeed = new double[] { raw.WheelSpeedFrontLeft, raw.WheelSpeedFrontRight, raw.WheelSpeedRearLeft, raw.WheelSpeedRearRight };
                // GetLocalVelocity yields (lateral, upward, forward), and LocalVelocity is given
                // them reordered as forward, lateral, upward.
                var local = GetLocalVelocity(NewData);
                res.LocalVelocity = new LocalVelocity(local.Z, local.X, local.Y);
            }
            return res;
        }

        /// <summary>
        /// World velocity projected on the car's axes, as (lateral, upward, forward).
        /// </summary>
        protected virtual Vector3 GetLocalVelocity(StatusData<TPacket> data)
        {
            var raw = data.Raw;
            var velocity = new Vector3(raw.WorldSpeedX, raw.WorldSpeedY, raw.WorldSpeedZ);
            var right = new Vector3(raw.XR, raw.Roll, raw.ZR);
            var forward = new Vector3(raw.XD, raw.YD, raw.ZD);
            var up = Vector3.Cross(forward, right);
            return new Vector3(Vector3.Dot(velocity, right), Vector3.Dot(velocity, up), Vector3.Dot(velocity, forward));
        }

        /// <summary>
        /// The factor 3.6 turns m/s into km/h: 25 m/s gives 90 km/h.
        /// </summary>
        protected override double? GD_GroundSpeedKmH() => FeedbackData.ToSpeed(NewData.Raw.WorldSpeedX, NewData.Raw.WorldSpeedY, NewData.Raw.WorldSpeedZ) * 3.6;

        /// <summary>
        /// Both accelerations arrive in g and are returned in m/s².
        /// </summary>
        protected override double? GD_AccelerationSway() => NewData.Raw.LateralAcceleration * Gravity;

        protected override double? GD_AccelerationSurge() => NewData.Raw.LongitudinalAcceleration * Gravity;

        // Orientation from the direction vectors: forward (XD, YD, ZD) and right (XR, Roll, ZR),
        // Y up.
        protected override double GD_OrientationPitch() => GeometryUtilities.RadianToDegree(Math.Asin(Clamp(NewData.Raw.YD)));

        /// <summary>
        /// Roll is the asin of the right vector's Y component. A right vector of (0.866, 0.5, 0)
        /// gives 30°.
        /// </summary>
        protected override double GD_OrientationRoll() => GeometryUtilities.RadianToDegree(Math.Asin(Clamp(NewData.Raw.Roll)));

        /// <summary>
        /// Yaw is 0 facing +Z and 90 facing +X: forward (1, 0, 0) gives atan2(1, 0) = 90°.
        /// </summary>
        protected override double GD_OrientationYaw() => GeometryUtilities.RadianToDegree(Math.Atan2(NewData.Raw.XD, NewData.Raw.ZD));

        /// <summary>
        /// Math.Asin returns NaN outside -1..1, and float rounding can push a unit-vector component
        /// just past 1.
        /// </summary>
        private static double Clamp(double v) => Math.Max(-1, Math.Min(1, v));

        /// <summary>
        /// Each packet is scaled by its own gearing flag.
        /// </summary>
        protected override double GD_Rpms() => NewData.Raw.EngineRevs * datareader.RPMRatio(NewData.Raw.IsF1Gearing);

        /// <summary>
        /// The first level carries no max rpm; CodemastersManager supplies it from the full
        /// datagram.
        /// </summary>
        [NotAvailable] protected override double GD_MaxRpm() => 0;

        /// <summary>
        /// The gearing flag is passed so both numberings map to one gear text; F1 gearing counts 0
        /// as reverse and 1 as neutral.
        /// </summary>
        protected override string GD_Gear() => datareader.GetGear((int)NewData.Raw.Gear, NewData.Raw.IsF1Gearing);

        [NotAvailable] protected override int GD_MaxGears() => 0;

        protected override double GD_SpeedKmh() => NewData.Raw.Speed * 3.6;

        /// <summary>
        /// Pedals arrive as 0..1 and are reported in percent: 0.5 becomes 50.
        /// </summary>
        protected override double GD_Throttle() => NewData.Raw.Throttle * 100;

        protected override double GD_Brake() => NewData.Raw.Brake * 100;

        protected override double GD_Clutch() => NewData.Raw.Clutch * 100;

        [NotAvailable]
        protected override double GD_Handbrake() => 0;

        [NotAvailable] protected override double GD_Fuel() => 0;

        [NotAvailable] protected override double GD_MaxFuel() => 0;

        /// <summary>
        /// The cast truncates a fractional lap count.
        /// </summary>
        protected override int GD_CompletedLaps() => (int)NewData.Raw.Lap;

        [NotAvailable] protected override int GD_TotalLaps() => 0;

        [NotAvailable] protected override int GD_Position() => 0;

        protected override TimeSpan GD_CurrentLapTime() => TimeSpanFromSeconds(NewData.Raw.LapTime);

        [NotAvailable] protected override TimeSpan GD_LastLapTime() => TimeSpan.Zero;

        [NotAvailable]
        protected override TimeSpan GD_BestLapTime() => TimeSpan.Zero;

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest() => null;

        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest() => null;

        [NotAvailable]
        protected override double? GD_DeltaToSessionBest() => null;

        [NotAvailable] protected override int GD_CurrentSectorIndex() => 0;

        [NotAvailable] protected override TimeSpan? GD_Sector1Time() => null;

        [NotAvailable] protected override TimeSpan? GD_Sector2Time() => null;

        [NotAvailable] protected override double GD_TrackLength() => 0;

        /// <summary>
        /// This goes through the virtual GD_TrackLength, so it is always 0 here. Once
        /// CodemastersManager supplies a length it becomes a fraction, not a percent: 2500 m into a
        /// 5000 m track gives 0.5.
        /// </summary>
        protected override double GD_TrackPositionPercent() => GD_TrackLength() > 0 ? NewData.Raw.LapDistance / GD_TrackLength() : 0;

        /// <summary>
        /// The datagram names no track: the track is told apart by its length in metres.
        /// </summary>
        protected override string GD_TrackName() => GD_TrackLength() > 0 ? GD_TrackLength().ToString("0") : null;

        [NotAvailable]
        protected override string GD_TrackConfig() => null;

        [NotAvailable] protected override string GD_CarModel() => null;

        /// <summary>
        /// Coordinates stay in the datagram's own axes, Y up.
        /// </summary>
        protected override double[] GD_CarCoordinates() => new double[] { NewData.Raw.X, NewData.Raw.Y, NewData.Raw.Z };

        [NotAvailable] protected override int GD_IsInPit() => 0;

        [NotAvailable] protected override int GD_IsInPitLane() => 0;

        [NotAvailable] protected override int GD_DRSEnabled() => 0;

        [NotAvailable]
        protected override int GD_DRSAvailable() => 0;

        [NotAvailable] protected override int GD_TCLevel() => 0;

        [NotAvailable]
        protected override int GD_TCActive() => 0;

        [NotAvailable] protected override int GD_ABSLevel() => 0;

        [NotAvailable]
        protected override int GD_ABSActive() => 0;

        [NotAvailable] protected override double GD_BrakeTemperatureFrontLeft() => 0;

        [NotAvailable] protected override double GD_BrakeTemperatureFrontRight() => 0;

        [NotAvailable] protected override double GD_BrakeTemperatureRearLeft() => 0;

        [NotAvailable] protected override double GD_BrakeTemperatureRearRight() => 0;

        [NotAvailable] protected override double GD_TyrePressureFrontLeft() => 0;

        [NotAvailable] protected override double GD_TyrePressureFrontRight() => 0;

        [NotAvailable] protected override double GD_TyrePressureRearLeft() => 0;

        [NotAvailable] protected override double GD_TyrePressureRearRight() => 0;

        // What the datagram does not carry.
        [NotAvailable] protected override double GD_AirTemperature() => 0;
        [NotAvailable] protected override double GD_RoadTemperature() => 0;
        [NotAvailable] protected override double? GD_BrakeBias() => null;
        [NotAvailable] protected override double GD_CarDamage1() => 0;
        [NotAvailable] protected override double GD_CarDamage2() => 0;
        [NotAvailable] protected override double GD_CarDamage3() => 0;
        [NotAvailable] protected override double GD_CarDamage4() => 0;
        [NotAvailable] protected override double GD_CarDamage5() => 0;
        [NotAvailable] protected override double GD_EngineTorque() => 0;
        [NotAvailable] protected override int? GD_EngineMap() => null;
        [NotAvailable] protected override int GD_Flag_Orange() => 0;
        [NotAvailable] protected override int GD_Flag_Black() => 0;
        [NotAvailable] protected override int GD_Flag_Blue() => 0;
        [NotAvailable] protected override int GD_Flag_Checkered() => 0;
        [NotAvailable] protected override int GD_Flag_Green() => 0;
        [NotAvailable] protected override int GD_Flag_White() => 0;
        [NotAvailable] protected override int GD_Flag_Yellow() => 0;
        [NotAvailable] protected override double GD_MaxTurbo() => 0;
        [NotAvailable] protected override double GD_Turbo() => 0;
        [NotAvailable] protected override double GD_OilPressure() => 0;
        [NotAvailable] protected override double GD_OilTemperature() => 0;
        [NotAvailable] protected override double GD_WaterTemperature() => 0;
        [NotAvailable] protected override int GD_PitLimiterOn() => 0;
        [NotAvailable] protected override TimeSpan GD_SessionTimeLeft() => TimeSpan.Zero;
        [NotAvailable] protected override string GD_SessionTypeName() => null;
        [NotAvailable] public override int GD_TurnIndicatorLeft() => 0;
        [NotAvailable] public override int GD_TurnIndicatorRight() => 0;
        [NotAvailable] public override bool? GD_PushToPassActive() => null;
        [NotAvailable] protected override double GD_TyreDirtFrontLeft() => 0;
        [NotAvailable] protected override double GD_TyreDirtFrontRight() => 0;
        [NotAvailable] protected override double GD_TyreDirtRearLeft() => 0;
        [NotAvailable] protected override double GD_TyreDirtRearRight() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureFrontLeft() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureFrontLeftInner() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureFrontLeftMiddle() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureFrontLeftOuter() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureFrontRight() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureFrontRightInner() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureFrontRightMiddle() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureFrontRightOuter() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureRearLeft() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureRearLeftInner() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureRearLeftMiddle() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureRearLeftOuter() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureRearRight() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureRearRightInner() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureRearRightMiddle() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureRearRightOuter() => 0;
        [NotAvailable] protected override double GD_TyreWearFrontLeft() => 0;
        [NotAvailable] protected override double GD_TyreWearFrontRight() => 0;
        [NotAvailable] protected override double GD_TyreWearRearLeft() => 0;
        [NotAvailable] protected override double GD_TyreWearRearRight() => 0;
    }

    /// <summary>
    /// Reader of the older titles that send the first level of the datagram (Dirt 2, Dirt 3, Dirt
    /// Showdown, GRID, GRID 2).
    /// </summary>
    public class CodemastersExtradata1Manager : CodemastersManagerBase<TelemetryPacketExtradata1>
    {
        /// <summary>
        /// Only the first level is read, so every value the base marks not available stays so.
        /// </summary>
        public CodemastersExtradata1Manager(bool largeBin) : base(largeBin)
        {
        }
    }
}
