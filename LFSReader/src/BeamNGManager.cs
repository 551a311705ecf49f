/*
 * Maps telemetry from a UDP OutGauge reader, plus an extra motion-sim block of velocities,
 * accelerations and yaw/pitch/roll angles, onto the game-manager getters of its base class.
 * GetNewRawData builds each raw sample from the reader's latest packet and its last motion-sim
 * record, and the GD_ getters then read that sample through NewData.Raw. Dashboard-light flags
 * drive the indicator, ABS, traction-control and pit-limiter values, pedal and fuel readings are
 * scaled by 100, and speeds become km/h. Most session, lap, flag and tyre values have no source
 * here and return fixed placeholders. Setting UDPPort disposes the current reader and opens a new
 * one on the new port, carrying over its forward targets.
 */
using System;
using System.Collections.Generic;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using InSimDotNet.Out;
using System.Numerics;

using InSimDotNet;

namespace LFSReader {
  /// <summary>
  /// The generic arguments bind the base class to the extended OutGauge sample with an optional
  /// simhub_t block and to the reader that supplies LatestData, LastMotionSim, Port and IsRunning.
  /// </summary>
  [GameInstallManager(typeof(BeamNgManagerInstaller))]
  public class BeamNgManager : GameManagerBase<OutGaugeEventArgsEx<simhub_t?>, OutGaugeDataReaderBeamNG>, IUDPGame, IGameManager, ICarManager, IUDPForward {

    /// <summary>
    /// Null reports the push-to-pass state as unknown rather than as off.
    /// </summary>
    [NotAvailable]
    public override bool? GD_PushToPassActive() {
      return null;
    }

    [NotAvailable]
    protected override double GD_TrackPositionPercent() {
      return -1;
    }

    [NotAvailable]
    protected override double GD_Handbrake() {
      return 0;
    }

    /// <summary>
    /// Unlike its placeholder neighbours, this has no NotAvailable mark, so a gear count of 0 is
    /// reported as an ordinary value.
    /// </summary>
    protected override int GD_MaxGears() {
      return 0;
    }

    [NotAvailable]
    protected override int? GD_EngineMap() {
      return null;
    }

    /// <summary>
    /// Hazards count as a left signal: the result is 0 only when neither the left-turn nor the
    /// hazard flag is set, so with hazards alone this and the right indicator both return 1.
    /// </summary>
    public override int GD_TurnIndicatorLeft() {
      if (!NewData.Raw.ShowLights.HasFlag(DashLightFlags.LEFT_TURN_SIGNAL) &&
          !NewData.Raw.ShowLights.HasFlag(DashLightFlags.HAZARDS)) {
        return 0;
      }
      return 1;
    }

    /// <summary>
    /// Mirrors the left indicator, with the same hazard rule.
    /// </summary>
    public override int GD_TurnIndicatorRight() {
      if (!NewData.Raw.ShowLights.HasFlag(DashLightFlags.RIGHT_TURN_SIGNAL) &&
          !NewData.Raw.ShowLights.HasFlag(DashLightFlags.HAZARDS)) {
        return 0;
      }
      return 1;
    }

    [NotAvailable]
    protected override int GD_Flag_Orange() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_ERSMax() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_ERSStored() {
      return 0;
    }

    /// <summary>
    /// Menu state is never detected; whether a session is active comes from IsGameInRace instead.
    /// </summary>
    protected override bool IsGameInMenus() {
      return false;
    }

    public BeamNgManager() : base() {
    }

    [NotAvailable]
    protected override double GD_TrackLength() {
      return 0;
    }

    /// <summary>
    /// The contextual argument is ignored, so the same fixed capability set is reported every time.
    /// </summary>
    protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual) {
      return new FeedbackCapabilities() {
        Brake = true,
        Gear = true,
        GearGrinding = false,
        WheelsRPS = false,
        WheelsSpeed = false,
        RPM = true,
        WheelsRumble = false,
        Speed = true,
        SuspensionVelocity = false,
        WheelsSlip = false,
        Yaw = true,
        Pitch = true,
        Roll = true,
        Coordinates = true,
        LocalVelocity = true,
        Heave = true,
        Sway = true,
        Surge = true,
        GroundSpeed = true
      };
    }

    /// <summary>
    /// The world velocity takes velZ into the vector's Y slot and velY into Z, so the component
    /// that CreateFromYawPitchRoll's yaw turns around is the game's velZ. When no motion data is
    /// present every component and angle falls back to 0, giving a zero vector and an identity
    /// rotation.
    /// </summary>
    protected override FeedbackData GD_FeedbackData() {

      // rotate the world velocity vector into car space
      var worldV = new Vector3(NewData.Raw.AdditionalData?.MotionSimData.velX ?? 0, NewData.Raw.AdditionalData?.MotionSimData.velZ ?? 0, NewData.Raw.AdditionalData?.MotionSimData.velY ?? 0);
      // Inverting the car's orientation quaternion turns a world-space vector into car space; the
      // angles are used as radians, matching the radian-to-degree conversion in the orientation
      // getters.
      var rot = Quaternion.Inverse(Quaternion.CreateFromYawPitchRoll(NewData.Raw.AdditionalData?.MotionSimData.yawPos ?? 0, NewData.Raw.AdditionalData?.MotionSimData.pitchPos ?? 0, NewData.Raw.AdditionalData?.MotionSimData.rollPos ?? 0));
      var localV = Vector3.Transform(worldV, rot);

      // Components are reordered and two are negated: a local vector of (2, 0, -10) becomes
      // LocalVelocity(10, -2, 0). Only LocalVelocity is set; other FeedbackData members keep their
      // defaults.
      return new FeedbackData() {
        // invert velocity in x/z so output is positive for longitudinal/lateral directions
        LocalVelocity = new LocalVelocity(-localV.Z, -localV.X, localV.Y),
      };
    }

    /// <summary>
    /// Uses the magnitude of the motion-sim velocity rather than the packet's Speed, times 3.6; a
    /// velocity of (3, 0, 4) gives 5, so 18 km/h.
    /// </summary>
    protected override double? GD_GroundSpeedKmH() {
      var vel = new Vector3(NewData.Raw.AdditionalData?.MotionSimData.velX ?? 0, NewData.Raw.AdditionalData?.MotionSimData.velZ ?? 0, NewData.Raw.AdditionalData?.MotionSimData.velY ?? 0);
      return vel.Length() * 3.6;
    }

    /// <summary>
    /// Radians from the motion-sim block become degrees; missing motion data yields 0. Roll and yaw
    /// below follow the same pattern.
    /// </summary>
    protected override double GD_OrientationPitch() {
      return GeometryUtilities.RadianToDegree(NewData.Raw.AdditionalData?.MotionSimData.pitchPos ?? 0);
    }

    protected override double GD_OrientationRoll() {
      return GeometryUtilities.RadianToDegree(NewData.Raw.AdditionalData?.MotionSimData.rollPos ?? 0);
    }

    protected override double GD_OrientationYaw() {
      return GeometryUtilities.RadianToDegree(NewData.Raw.AdditionalData?.MotionSimData.yawPos ?? 0);
    }

    /// <summary>
    /// Sway and surge negate accX and accY, while heave passes accZ through unchanged; each yields
    /// 0 when no motion data is present.
    /// </summary>
    [NotAvailable]
    protected override double? GD_AccelerationSway() {
      return -(NewData.Raw.AdditionalData?.MotionSimData.accX ?? 0);
    }

    [NotAvailable]
    protected override double? GD_AccelerationHeave() {
      return NewData.Raw.AdditionalData?.MotionSimData.accZ ?? 0;
    }

    [NotAvailable]
    protected override double? GD_AccelerationSurge() {
      return -(NewData.Raw.AdditionalData?.MotionSimData.accY ?? 0);
    }

    /// <summary>
    /// Reads the port straight from the current reader, so datareader must already be set before
    /// this getter is used.
    /// </summary>
    public override int UDPPort {
      get => datareader.Port;

      set {
        // Starts empty so that a first assignment, with no earlier reader, still gives the new
        // reader a target list.
        List<System.Net.IPEndPoint> targets = new List<System.Net.IPEndPoint>();

        // Forward targets are taken from the old reader so that packet forwarding keeps its
        // destinations across a port change.
        if (datareader != null) {
          datareader.Dispose();
          targets = datareader.outGauge.ForwardTargets;
        }

        // A new reader on the new port replaces the old one in datareader, and the carried-over
        // targets are attached to it.
        datareader = new OutGaugeDataReaderBeamNG(value);
        datareader.outGauge.ForwardTargets = targets;
      }
    }

    /// <summary>
    /// The reader created here is not stored in datareader, so the caller owns it and must dispose
    /// it.
    /// </summary>
    public IDisposable GetNewReader(int port) => new OutGaugeDataReaderBeamNG(port);

    /// <summary>
    /// The null-conditional call lets Exit run even when no reader was ever created.
    /// </summary>
    public override void Exit() {
      // Cleanup
      datareader?.Dispose();
    }

    /// <summary>
    /// The sample includes a default motion-sim block so that AdditionalData is not null for code
    /// that inspects sample data.
    /// </summary>
    public override OutGaugeEventArgsEx<simhub_t?> GetDataSample() {
      return new OutGaugeEventArgsEx<simhub_t?>() {
        AdditionalData = new simhub_t() { MotionSimData = new BeamNGMotionSim() }
      };
    }

    /// <summary>
    /// Gear 0 is reverse, 1 is neutral, and higher values shift down by one: gear 3 yields "2".
    /// </summary>
    public string GetGear(int gear) {
      if (gear == 0) {
        return "R";
      } else if (gear == 1) {
        return "N";
      }
      return "" + (gear - 1);
    }

    /// <summary>
    /// A session counts as active once a packet exists and the engine temperature is positive, or
    /// speed or throttle is non-zero; a stationary car with a cold engine and no throttle reads as
    /// not in a race.
    /// </summary>
    public override bool IsGameInRace() {
      return datareader.LatestData != null && (datareader.LatestData.EngTemp > 0 ||
                                               datareader.LatestData.Speed != 0 ||
                                               datareader.LatestData.Throttle != 0);
    }
    
    /// <summary>
    /// ABS and traction-control activity both come from the dash-light flags, as 1 or 0.
    /// </summary>
    protected override int GD_ABSActive() {
      return NewData.Raw.ShowLights.HasFlag(DashLightFlags.ABS_ACTIVE) ? 1 : 0;
    }

    [NotAvailable]
    protected override int GD_ABSLevel() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_AirTemperature() {
      return 0;
    }

    [NotAvailable]
    protected override TimeSpan? GD_AllTimeBest() {
      return null;
    }

    [NotAvailable]
    protected override TimeSpan GD_BestLapTime() {
      return TimeSpan.Zero;
    }

    /// <summary>
    /// Brake, clutch and throttle are multiplied by 100, so a raw 0.25 reads as 25.
    /// </summary>
    protected override double GD_Brake() {
      return NewData.Raw.Brake * 100;
    }

    [NotAvailable]
    protected override double? GD_BrakeBias() {
      return null;
    }

    [NotAvailable]
    protected override double GD_BrakeTemperatureFrontLeft() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_BrakeTemperatureFrontRight() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_BrakeTemperatureRearLeft() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_BrakeTemperatureRearRight() {
      return 0;
    }

    /// <summary>
    /// Returns no coordinate array, so callers must handle null here.
    /// </summary>
    protected override double[] GD_CarCoordinates() {
      return null;
    }

    [NotAvailable]
    protected override double GD_CarDamage1() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_CarDamage2() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_CarDamage3() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_CarDamage4() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_CarDamage5() {
      return 0;
    }

    protected override string GD_CarModel() {
      return NewData.Raw.Car;
    }

    protected override double GD_Clutch() {
      return NewData.Raw.Clutch * 100;
    }

    [NotAvailable]
    protected override int GD_CompletedLaps() {
      return 0;
    }

    /// <summary>
    /// Current lap time is the packet's Time value taken as is.
    /// </summary>
    protected override TimeSpan GD_CurrentLapTime() {
      return NewData.Raw.Time;
    }

    [NotAvailable]
    protected override int GD_CurrentSectorIndex() {
      return 0;
    }

    [NotAvailable]
    protected override double? GD_DeltaToAllTimeBest() {
      return null;
    }

    [NotAvailable]
    protected override double? GD_DeltaToSessionBest() {
      return null;
    }

    [NotAvailable]
    protected override int GD_DRSAvailable() {
      return 0;
    }

    [NotAvailable]
    protected override int GD_DRSEnabled() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_EngineTorque() {
      return 0;
    }

    [NotAvailable]
    protected override int GD_Flag_Black() {
      return 0;
    }

    [NotAvailable]
    protected override int GD_Flag_Blue() {
      return 0;
    }

    [NotAvailable]
    protected override int GD_Flag_Checkered() {
      return 0;
    }

    [NotAvailable]
    protected override int GD_Flag_White() {
      return 0;
    }

    [NotAvailable]
    protected override int GD_Flag_Yellow() {
      return 0;
    }

    [NotAvailable]
    protected override int GD_Flag_Green() {
      return 0;
    }

    [NotAvailable]
    protected override TimeSpan? GD_Sector1Time() {
      return null;
    }

    [NotAvailable]
    protected override TimeSpan? GD_Sector2Time() {
      return null;
    }

    /// <summary>
    /// Scaled by 100 and paired with a fixed maximum of 100, so the fuel value reads as a
    /// percentage of a full tank.
    /// </summary>
    protected override double GD_Fuel() {
      return NewData.Raw.Fuel * 100;
    }

    protected override string GD_Gear() {
      return GetGear(NewData.Raw.Gear);
    }

    /// <summary>
    /// In-pit, in-pit-lane and pit-limiter (through GD_IsInPit) all derive from the one pit
    /// speed-limiter light, so they always agree.
    /// </summary>
    protected override int GD_IsInPit() {
      return NewData.Raw.ShowLights.HasFlag(DashLightFlags.PIT_SPEED_LIMITER) ? 1 : 0;
    }

    protected override int GD_IsInPitLane() {
      return NewData.Raw.ShowLights.HasFlag(DashLightFlags.PIT_SPEED_LIMITER) ? 1 : 0;
    }

    [NotAvailable]
    protected override TimeSpan GD_LastLapTime() {
      return TimeSpan.Zero;
    }

    protected override double GD_MaxFuel() {
      return 100;
    }

    [NotAvailable]
    protected override double GD_MaxRpm() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_MaxTurbo() {
      return 0;
    }

    /// <summary>
    /// Multiplies by 14.5038, the bar-to-psi factor, so a raw 2 becomes about 29.0.
    /// </summary>
    protected override double GD_OilPressure() {
      return NewData.Raw.OilPressure * 14.5038;
    }

    protected override double GD_OilTemperature() {
      return NewData.Raw.OilTemp;
    }

    protected override int GD_PitLimiterOn() {
      return GD_IsInPit();
    }

    /// <summary>
    /// Position is fixed at 1, since no race order is available.
    /// </summary>
    [NotAvailable]
    protected override int GD_Position() {
      return 1;
    }

    [NotAvailable]
    protected override double GD_RoadTemperature() {
      return 0;
    }

    protected override double GD_Rpms() {
      return NewData.Raw.RPM;
    }

    [NotAvailable]
    protected override TimeSpan GD_SessionTimeLeft() {
      return TimeSpan.Zero;
    }

    [NotAvailable]
    protected override string GD_SessionTypeName() {
      return "";
    }

    /// <summary>
    /// The packet speed times 3.6; a raw 25 becomes 90 km/h.
    /// </summary>
    protected override double GD_SpeedKmh() {
      return NewData.Raw.Speed * 3.6;
    }

    protected override int GD_TCActive() {
      return NewData.Raw.ShowLights.HasFlag(DashLightFlags.TRACTION_CONTROL_ACTIVE) ? 1 : 0;
    }

    [NotAvailable]
    protected override int GD_TCLevel() {
      return 0;
    }

    protected override double GD_Throttle() {
      return NewData.Raw.Throttle * 100;
    }

    [NotAvailable]
    protected override int GD_TotalLaps() {
      return 0;
    }

    [NotAvailable]
    protected override string GD_TrackConfig() {
      return null;
    }

    [NotAvailable]
    protected override string GD_TrackName() {
      return null;
    }

    protected override double GD_Turbo() {
      return NewData.Raw.Turbo;
    }

    [NotAvailable]
    protected override double GD_TyreDirtFrontLeft() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_TyreDirtFrontRight() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_TyreDirtRearLeft() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_TyreDirtRearRight() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureFrontLeft() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureFrontRight() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureRearLeft() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureRearRight() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_TyrePressureFrontLeft() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_TyrePressureFrontRight() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_TyrePressureRearLeft() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_TyrePressureRearRight() {
      return 0;
    }

    /// <summary>
    /// Inner, middle and outer temperatures for each corner repeat that corner's single value,
    /// which is 0 here.
    /// </summary>
    [NotAvailable]
    protected override double GD_TyreTemperatureFrontLeftInner() {
      return GD_TyreTemperatureFrontLeft();
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureFrontLeftMiddle() {
      return GD_TyreTemperatureFrontLeft();
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureFrontLeftOuter() {
      return GD_TyreTemperatureFrontLeft();
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureFrontRightInner() {
      return GD_TyreTemperatureFrontRight();
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureFrontRightMiddle() {
      return GD_TyreTemperatureFrontRight();
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureFrontRightOuter() {
      return GD_TyreTemperatureFrontRight();
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureRearLeftInner() {
      return GD_TyreTemperatureRearLeft();
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureRearLeftMiddle() {
      return GD_TyreTemperatureRearLeft();
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureRearLeftOuter() {
      return GD_TyreTemperatureRearLeft();
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureRearRightInner() {
      return GD_TyreTemperatureRearRight();
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureRearRightMiddle() {
      return GD_TyreTemperatureRearRight();
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureRearRightOuter() {
      return GD_TyreTemperatureRearRight();
    }

    [NotAvailable]
    protected override double GD_TyreWearFrontLeft() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_TyreWearFrontRight() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_TyreWearRearLeft() {
      return 0;
    }

    [NotAvailable]
    protected override double GD_TyreWearRearRight() {
      return 0;
    }

    /// <summary>
    /// Water temperature reports the packet's engine temperature.
    /// </summary>
    [NotAvailable]
    protected override double GD_WaterTemperature() {
      return NewData.Raw.EngTemp;
    }

    /// <summary>
    /// Returns null until the reader has a packet. Otherwise the packet is wrapped and given the
    /// last motion-sim record, or a default all-zero record if none has arrived, which is why the
    /// motion getters read zeros rather than fail before motion data exists.
    /// </summary>
    protected override OutGaugeEventArgsEx<simhub_t?> GetNewRawData() {
      if (datareader.LatestData == null) { return null; }
      return new OutGaugeEventArgsEx<simhub_t?>(datareader.LatestData) {
        AdditionalData = new simhub_t() { MotionSimData = datareader.LastMotionSim ?? default(BeamNGMotionSim) }
      };
    }

    /// <summary>
    /// Pause is never detected and always reads as false.
    /// </summary>
    protected override bool IsGamePaused() {
      return false;
    }

    /// <summary>
    /// Running state depends only on the reader's IsRunning flag, not on any game process check.
    /// </summary>
    protected override bool IsGameRunning() {
      return CheckGameRunning();
    }

    /// <summary>
    /// No preparation step is needed before parsing, as every getter reads NewData.Raw directly.
    /// </summary>
    protected override void PreParseData() {
    }

    private bool CheckGameRunning() {
      return datareader.IsRunning;
    }


  }
}
