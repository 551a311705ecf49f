/*
 * Turns the game's shared-memory samples, plus optional UDP packets, into the values the base game
 * manager asks for through its GD_ getters. The constructor starts the shared-memory reader.
 * Assigning UDPPort builds a listener whose event handlers keep the latest participant-strings and
 * telemetry packets in properties. GetNewRawData copies those packets onto each new sample, so
 * every getter reads one snapshot through NewData.Raw. The stored packets are cleared whenever the
 * game is paused or the reader stops. The player's row is found by GetParticipantIndex, and
 * feedback values are computed from the difference between the new sample and the old one.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using log4net;
using Newtonsoft.Json;
using PCarsSharedMemory.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace PCarsSharedMemory {
  public class PCarsManager :
    GameManagerBase<PCarsAPIStruct, Reader.PCarsReader>,
    IUDPGame, IUDPForward {

    /// <summary>
    /// GLOBAL DATA
    /// </summary>
    [NotAvailable]
    public override Boolean? GD_PushToPassActive() {
      return null;
    }

    /// <summary>
    /// mLocalAcceleration is read by axis: element 0 is sway, 1 is heave and 2 is surge. The values
    /// are passed through with no unit conversion.
    /// </summary>
    protected override Nullable<Double> GD_AccelerationSway() {
      return NewData.Raw.mLocalAcceleration[0];
    }

    protected override Nullable<Double> GD_AccelerationHeave() {
      return NewData.Raw.mLocalAcceleration[1];
    }

    protected override Nullable<Double> GD_AccelerationSurge() {
      return NewData.Raw.mLocalAcceleration[2];
    }

    [NotAvailable]
    protected override Double GD_Handbrake() {
      return 0.0;
    }

    protected override Int32 GD_MaxGears() {
      return NewData.Raw.mNumGears;
    }

    /// <summary>
    /// A fixed maximum of 100 is reported as the scale against which GD_ERSStored's raw
    /// mBoostAmount is read.
    /// </summary>
    protected override Double GD_ERSMax() {
      return 100.0;
    }

    protected override Double GD_ERSStored() {
      return NewData.Raw.mBoostAmount;
    }

    [NotAvailable]
    protected override Nullable<Int32> GD_EngineMap() {
      return null;
    }

    [NotAvailable]
    public override int GD_TurnIndicatorLeft() {
      return 0;
    }

    [NotAvailable]
    public override int GD_TurnIndicatorRight() {
      return 0;
    }

    /// <summary>
    /// Menu state is never derived here; IsGameInRace and IsGamePaused use the game-state flags
    /// instead.
    /// </summary>
    protected override Boolean IsGameInMenus() {
      return false;
    }

    protected override Double GD_TrackLength() {
      return NewData.Raw.mTrackLength;
    }

    /// <summary>
    /// mOrientation is read as index 0 = pitch, 1 = yaw, 2 = roll, converted from radians to
    /// degrees; for example 0.5 rad becomes about 28.6°.
    /// </summary>
    protected override Double GD_OrientationPitch() {
      return GeometryUtilities.RadianToDegree(NewData.Raw.mOrientation[0]);
    }

    protected override Double GD_OrientationRoll() {
      return GeometryUtilities.RadianToDegree(NewData.Raw.mOrientation[2]);
    }

    protected override Double GD_OrientationYaw() {
      return GeometryUtilities.RadianToDegree(NewData.Raw.mOrientation[1]);
    }

    /// <summary>
    /// Stays null until UDPPort is first assigned; the UDPPort getter and Exit check for null
    /// before using it.
    /// </summary>
    ProjectCarsListener.ProjectCarsListener udplistener;

    public PCarsManager() {
      // The reader is started right away so that IsGameRunning can poll datareader.IsRunning from
      // the first update.
      datareader = new Reader.PCarsReader();
      datareader.Start();
    }

    /// <summary>
    /// Written by the UDP event handler, copied onto each raw sample by GetNewRawData, and reset to
    /// null by IsGamePaused and IsGameRunning.
    /// </summary>
    public ProjectCarsListener.Packets.sParticipantInfoStringsAdditional LastUDPParticipantInfoAdditionnal { get; private set; }

    public ProjectCarsListener.Packets.sTelemetryData LastUDPTelemetry { get; private set; }

    public override int UDPPort {
      // Reports 0 while no listener has been created.
      get => udplistener?.Port ?? 0;
      set {
        // The old listener's handlers are detached before it is disposed, so it can no longer
        // write packets into this manager's properties.
        if (udplistener != null) {
          udplistener.ParticipantInfoStrings -= Udplistener_ParticipantInfoStrings;
          udplistener.ParticipantInfoStringsAdditional -= Udplistener_ParticipantInfoStringsAdditional;
          udplistener.Telemetry -= Udplistener_Telemetry;
          udplistener.Dispose();
        }

        // The new listener is started before its handlers are attached, so packets that arrive in
        // that gap are not recorded.
        udplistener = new ProjectCarsListener.ProjectCarsListener(value);
        udplistener.Start();
        udplistener.ParticipantInfoStrings += Udplistener_ParticipantInfoStrings;
        udplistener.ParticipantInfoStringsAdditional += Udplistener_ParticipantInfoStringsAdditional;
        udplistener.Telemetry += Udplistener_Telemetry;
      }
    }

    public ProjectCarsListener.Packets.sParticipantInfoStrings LastUPDParticipants { get; private set; }

    /// <summary>
    /// Builds a separate listener on the given port with none of this manager's handlers attached;
    /// the caller owns it and must dispose it.
    /// </summary>
    public IDisposable GetNewReader(int port) {
      return new ProjectCarsListener.ProjectCarsListener(port);
    }

    /// <summary>
    /// Passes straight through to the active listener, so UDPPort must have been assigned before
    /// this property is read or written.
    /// </summary>
    public override System.Collections.Generic.List<IPEndPoint> UDPForwardTargets {
      get => udplistener.ForwardTargets;
      set => udplistener.ForwardTargets = value;
    }

    /// <summary>
    /// Maps the raw gear number to a label: 0 gives "N", -1 gives "R", and any other value gives
    /// its digits, for example 3 gives "3".
    /// </summary>
    public static string GetGear(int gear) {
      if (gear == 0) {
        return "N";
      } else if (gear == -1) {
        return "R";
      } else {
        return gear.ToString();
      }
    }

    public override void Exit() {
      datareader.Stop();
      udplistener?.Stop();
    }

    /// <summary>
    /// FillSharedMemory takes an object by reference, so the sample goes through a local object
    /// variable and is cast back afterwards. The telemetry field is then set to an empty packet, so
    /// the UDP-based getters see a non-null telemetry in this sample.
    /// </summary>
    public override PCarsAPIStruct GetDataSample() {
      PCarsAPIStruct newdata = new PCarsAPIStruct();
      object tmp = newdata;
      SharedMemoryHelper.FillSharedMemory(ref tmp);
      newdata = (PCarsAPIStruct)tmp;
      newdata.LastUDPTelemetry = new ProjectCarsListener.Packets.sTelemetryData();
      return newdata;
    }

    /// <summary>
    /// Counts as in race when the game-state value has either the paused or the playing flag.
    /// </summary>
    public override bool IsGameInRace() {
      return ((Enums.eGameState)NewData.Raw.mGameState).HasFlag(Enums.eGameState.GAME_INGAME_PAUSED) || ((Enums.eGameState)NewData.Raw.mGameState).HasFlag(Enums.eGameState.GAME_INGAME_PLAYING);
    }

    /// <summary>
    /// Reads the ABS bit of mCarFlags as 1 or 0; GD_TCActive and GD_PitLimiterOn test other bits of
    /// the same field.
    /// </summary>
    protected override Int32 GD_ABSActive() {
      return ((Enums.eCarFlags)NewData.Raw.mCarFlags).HasFlag(Enums.eCarFlags.CAR_ABS) ? 1 : 0;
    }

    [NotAvailable]
    protected override Int32 GD_ABSLevel() {
      return 0;
    }

    protected override Double GD_AirTemperature() {
      return NewData.Raw.mAmbientTemperature;
    }

    protected override Nullable<TimeSpan> GD_AllTimeBest() {
      return TimeSpanFromSeconds(NewData.Raw.mPersonalFastestLapTime, TimeSpan.Zero);
    }

    protected override TimeSpan GD_BestLapTime() {
      return TimeSpanFromSeconds(NewData.Raw.mSessionFastestLapTime, TimeSpan.Zero);
    }

    /// <summary>
    /// Scales the raw pedal value by 100, so 0.35 becomes 35; GD_Throttle and GD_Clutch use the
    /// same scaling.
    /// </summary>
    protected override Double GD_Brake() {
      return NewData.Raw.mBrake * 100.0;
    }

    [NotAvailable]
    protected override Nullable<Double> GD_BrakeBias() {
      return null;
    }

    /// <summary>
    /// The four-wheel arrays are indexed 0 front-left, 1 front-right, 2 rear-left, 3 rear-right;
    /// the tyre temperature, wear and pressure getters use the same order.
    /// </summary>
    protected override Double GD_BrakeTemperatureFrontLeft() {
      return NewData.Raw.mBrakeTempCelsius[0];
    }

    protected override Double GD_BrakeTemperatureFrontRight() {
      return NewData.Raw.mBrakeTempCelsius[1];
    }

    protected override Double GD_BrakeTemperatureRearLeft() {
      return NewData.Raw.mBrakeTempCelsius[2];
    }

    protected override Double GD_BrakeTemperatureRearRight() {
      return NewData.Raw.mBrakeTempCelsius[3];
    }

    protected override Double[] GD_CarCoordinates() {
      Int32 partidx = GetParticipantIndex();

      // Needs a resolved player index. A position whose components add up to zero is treated as no
      // data and yields null. Z is negated, so (10, 2, 5) is returned as (10, 2, -5), the same
      // flip GD_Opponents applies.
      if (partidx >= 0 && NewData.Raw.mParticipantData[partidx].mWorldPosition.Sum() != 0) {
        return new Double[] {
              NewData.Raw.mParticipantData[partidx].mWorldPosition[0],
              NewData.Raw.mParticipantData[partidx].mWorldPosition[1],
              -NewData.Raw.mParticipantData[partidx].mWorldPosition[2]
        };
      }

      return null;
    }

    /// <summary>
    /// Returns the player's lap distance as a fraction of the track length, so 2500 m on a 5000 m
    /// track gives 0.5. It returns -1 when the track length is not positive or the player cannot be
    /// found.
    /// </summary>
    protected override Double GD_TrackPositionPercent() {
      Double tracklen = GD_TrackLength();

      if (tracklen > 0) {
        Int32 partidx = GetParticipantIndex();

        if (partidx >= 0) {
          return (NewData.Raw.mParticipantData[partidx].mCurrentLapDistance) / tracklen;
        }

        return -1;
      }

      return -1;
    }

    protected override Double GD_CarDamage1() {
      return NewData.Raw.mEngineDamage * 100;
    }

    protected override Double GD_CarDamage2() {
      return NewData.Raw.mAeroDamage * 100;
    }

    protected override Double GD_CarDamage3() {
      // Averages the four brake-damage values and scales them to a percentage; for example 0.2, 0,
      // 0, 0 gives 5. GD_CarDamage4 does the same for suspension damage.
      return NewData.Raw.mBrakeDamage.Average() * 100;
    }

    protected override Double GD_CarDamage4() {
      return NewData.Raw.mSuspensionDamage.Average() * 100;
    }

    [NotAvailable]
    protected override Double GD_CarDamage5() {
      return 0;
    }

    protected override String GD_CarModel() {
      return NewData.Raw.mCarName;
    }

    protected override Double GD_Clutch() {
      return NewData.Raw.mClutch * 100f;
    }

    protected override Int32 GD_CompletedLaps() {
      Int32 partidx = GetParticipantIndex();

      if (partidx >= 0) {
        // Completed laps are taken as the current lap minus one, so a driver on lap 3 has
        // completed 2. It gives 0 when the player index is unknown.
        return (int)NewData.Raw.mParticipantData[partidx].mCurrentLap - 1;
      }

      return 0;
    }

    protected override TimeSpan GD_CurrentLapTime() {
      return TimeSpanFromSeconds(NewData.Raw.mCurrentTime, TimeSpan.Zero);
    }

    protected override Int32 GD_CurrentSectorIndex() {
      Int32 partidx = GetParticipantIndex();

      if (partidx >= 0) {
        // A negative raw sector is clamped to 0. GD_Sector1Time and GD_Sector2Time compare against
        // this index.
        return Math.Max(0, (Int32)NewData.Raw.mParticipantData[partidx].mCurrentSector);
      }

      return 0;
    }

    [NotAvailable]
    protected override Nullable<Double> GD_DeltaToAllTimeBest() {
      return null;
    }

    [NotAvailable]
    protected override Nullable<Double> GD_DeltaToSessionBest() {
      return null;
    }

    [NotAvailable]
    protected override Int32 GD_DRSAvailable() {
      return 0;
    }

    [NotAvailable]
    protected override Int32 GD_DRSEnabled() {
      return 0;
    }

    protected override Double GD_OilPressure() {
      // Converts kPa to psi: 300 kPa × 0.145038 is about 43.5 psi.
      return NewData.Raw.mOilPressureKPa * 0.1450380000;
    }

    protected override Double GD_OilTemperature() {
      return NewData.Raw.mOilTempCelsius;
    }

    protected override Double GD_WaterTemperature() {
      return NewData.Raw.mWaterTempCelsius;
    }

    protected override Double GD_EngineTorque() {
      // Comes only from the UDP telemetry packet and gives 0 when no packet is attached to the
      // sample.
      return NewData.Raw.LastUDPTelemetry?.sEngineTorque ?? 0;
    }

    protected override Int32 GD_Flag_Black() {
      // Each flag getter compares against the single highest flag colour, so at most one of them
      // returns 1 at a time.
      return NewData.Raw.mHighestFlagColour == (uint)Enums.eFlagColors.FLAG_COLOUR_BLACK ? 1 : 0;
    }

    protected override Int32 GD_Flag_Blue() {
      return NewData.Raw.mHighestFlagColour == (uint)Enums.eFlagColors.FLAG_COLOUR_BLUE ? 1 : 0;
    }

    protected override Int32 GD_Flag_Checkered() {
      return NewData.Raw.mHighestFlagColour == (uint)Enums.eFlagColors.FLAG_COLOUR_CHEQUERED ? 1 : 0;
    }

    protected override Int32 GD_Flag_Green() {
      return NewData.Raw.mHighestFlagColour == (uint)Enums.eFlagColors.FLAG_COLOUR_GREEN ? 1 : 0;
    }

    protected override Int32 GD_Flag_White() {
      return NewData.Raw.mHighestFlagColour == (uint)Enums.eFlagColors.FLAG_COLOUR_WHITE ? 1 : 0;
    }

    protected override Int32 GD_Flag_Yellow() {
      return NewData.Raw.mHighestFlagColour == (uint)Enums.eFlagColors.FLAG_COLOUR_YELLOW ? 1 : 0;
    }

    [NotAvailable]
    protected override Int32 GD_Flag_Orange() {
      return 0;
    }

    protected override Double GD_Fuel() {
      // mFuelLevel is a fraction of capacity, so 0.5 with a 60 capacity gives 30.
      return NewData.Raw.mFuelLevel * NewData.Raw.mFuelCapacity;
    }

    protected override Double GD_Throttle() {
      return NewData.Raw.mThrottle * 100.0;
    }

    protected override String GD_Gear() {
      return GetGear(NewData.Raw.mGear);
    }

    protected override Int32 GD_IsInPit() {
      return ((Enums.ePitMode)NewData.Raw.mPitMode).HasFlag(Enums.ePitMode.PIT_MODE_IN_PIT) ? 1 : 0;
    }

    protected override Int32 GD_IsInPitLane() {
      Enums.ePitMode pit = (Enums.ePitMode)NewData.Raw.mPitMode;
      // Counts as in the pit lane while driving in, while driving out or while stopped in the pit;
      // GD_IsInPit only checks the last of these.
      if (pit.HasFlag(Enums.ePitMode.PIT_MODE_DRIVING_INTO_PITS) || pit.HasFlag(Enums.ePitMode.PIT_MODE_DRIVING_OUT_OF_PITS) || pit.HasFlag(Enums.ePitMode.PIT_MODE_IN_PIT)) {
        return 1;
      }
      return 0;
    }

    protected override TimeSpan GD_LastLapTime() {
      return TimeSpanFromSeconds(NewData.Raw.mLastLapTime, TimeSpan.Zero);
    }

    protected override Double GD_MaxFuel() {
      return NewData.Raw.mFuelCapacity;
    }

    protected override Double GD_MaxRpm() {
      return NewData.Raw.mMaxRPM;
    }

    [NotAvailable]
    protected override Double GD_MaxTurbo() {
      return 0;
    }

    protected override List<Opponent> GD_Opponents() {
      var list = new List<Opponent>();

      Int32 plyridx = GetParticipantIndex();

      // Only the first mNumParticipants rows are read, and rows not marked active are skipped.
      for (Int32 x = 0; x < NewData.Raw.mNumParticipants; x++) {
        if (NewData.Raw.mParticipantData[x].mIsActive) {
          TimeSpan fastestlap = TimeSpan.Zero;

          // Looks up the best lap by matching names against the last UDP participant-strings
          // packet. If several entries match, the last one wins; with no packet or no match the
          // lap stays at zero.
          if (!string.IsNullOrEmpty(NewData.Raw.mParticipantData[x].mName) && LastUPDParticipants != null) {
            for (int p = 0; p < LastUPDParticipants.sName.Length; p++) {
              if ((string)LastUPDParticipants.sName[p] == NewData.Raw.mParticipantData[x].mName) {
                fastestlap = TimeSpan.FromSeconds(LastUPDParticipants.sFastestLapTime[p]);
              }
            }
          }

          // IsPlayer compares the row against the index from GetParticipantIndex; Z is negated as
          // in GD_CarCoordinates, and pit flags and car name are filled with fixed values.
          list.Add(new Opponent() {
            Coordinates = new double[] {
              NewData.Raw.mParticipantData[x].mWorldPosition[0],
              NewData.Raw.mParticipantData[x].mWorldPosition[1],
              -NewData.Raw.mParticipantData[x].mWorldPosition[2]
            },
            Name = NewData.Raw.mParticipantData[x].mName,
            CarName = string.Empty,
            Position = (Int32)NewData.Raw.mParticipantData[x].mRacePosition,
            IsPlayer = (x == plyridx),
            BestLapTime = fastestlap,
            IsCarInPit = false,
            IsCarInPitLane = false,
            TrackPositionPercent = (NewData.Raw.mParticipantData[x].mCurrentLapDistance) / NewData.Raw.mTrackLength,
            CurrentLap = (Int32)NewData.Raw.mParticipantData[x].mCurrentLap,
          });
        }
      }

      return list;
    }

    protected override Int32 GD_PitLimiterOn() {
      return ((Enums.eCarFlags)NewData.Raw.mCarFlags).HasFlag(Enums.eCarFlags.CAR_SPEED_LIMITER) ? 1 : 0;
    }

    protected override Int32 GD_Position() {
      Int32 partidx = GetParticipantIndex();

      if (partidx >= 0) {
        return (Int32)NewData.Raw.mParticipantData[partidx].mRacePosition;
      }

      return 0;
    }

    protected override Double GD_RoadTemperature() {
      return NewData.Raw.mTrackTemperature;
    }

    protected override Double GD_Rpms() {
      return NewData.Raw.mRPM;
    }

    protected override TimeSpan GD_SessionTimeLeft() {
      // A negative remaining time is clamped to 0 before it is converted.
      return TimeSpanFromMilliseconds(Math.Max(NewData.Raw.mEventTimeRemaining, 0));
    }

    protected override String GD_SessionTypeName() {
      // Uses the enum member name with its SESSION_ prefix removed; a value with no named member
      // prints as its number instead.
      return ((Enums.eSessionState)NewData.Raw.mSessionState).ToString().Replace("SESSION_", "");
    }

    protected override Double GD_SpeedKmh() {
      // Converts m/s to km/h, so 25 m/s gives 90.
      return data.GameNewData.Raw.mSpeed * 3.6;
    }

    protected override Int32 GD_TCActive() {
      return ((Enums.eCarFlags)NewData.Raw.mCarFlags).HasFlag(Enums.eCarFlags.CAR_TC) ? 1 : 0;
    }

    [NotAvailable]
    protected override Int32 GD_TCLevel() {
      return 0;
    }

    protected override Int32 GD_TotalLaps() {
      return (int)NewData.Raw.mLapsInEvent;
    }

    protected override String GD_TrackConfig() {
      return NewData.Raw.mTrackVariation;
    }

    protected override String GD_TrackName() {
      return NewData.Raw.mTrackLocation;
    }

    [NotAvailable]
    protected override Double GD_Turbo() {
      return 0;
    }

    protected override Double GD_TyreTemperatureFrontLeft() {
      // The overall shared-memory tyre temperature; the Inner, Middle and Outer getters below fall
      // back to it when no UDP telemetry is attached.
      return NewData.Raw.mTyreTemp[0];
    }

    protected override Double GD_TyreTemperatureFrontRight() {
      return NewData.Raw.mTyreTemp[1];
    }

    protected override Double GD_TyreTemperatureRearLeft() {
      return NewData.Raw.mTyreTemp[2];
    }

    protected override Double GD_TyreTemperatureRearRight() {
      return NewData.Raw.mTyreTemp[3];
    }

    protected override Double GD_TyreTemperatureFrontLeftInner() {
      // Inner, middle and outer use the UDP rim, layer and carcass temperatures, converted from
      // Kelvin to Celsius; 353.15 gives 80. Samples from GetDataSample carry an empty telemetry
      // packet rather than null, so they take this branch.
      if (NewData.Raw.LastUDPTelemetry != null) {
        return NewData.Raw.LastUDPTelemetry.sTyreRimTemp[0] - 273.15D;
      } else {
        return GD_TyreTemperatureFrontLeft();
      }
    }

    protected override Double GD_TyreTemperatureFrontLeftMiddle() {
      if (NewData.Raw.LastUDPTelemetry != null) {
        return NewData.Raw.LastUDPTelemetry.sTyreLayerTemp[0] - 273.15D;
      } else {
        return GD_TyreTemperatureFrontLeft();
      }
    }

    protected override Double GD_TyreTemperatureFrontLeftOuter() {
      if (NewData.Raw.LastUDPTelemetry != null) {
        return NewData.Raw.LastUDPTelemetry.sTyreCarcassTemp[0] - 273.15D;
      } else {
        return GD_TyreTemperatureFrontLeft();
      }
    }

    protected override Double GD_TyreTemperatureFrontRightInner() {
      if (NewData.Raw.LastUDPTelemetry != null) {
        return NewData.Raw.LastUDPTelemetry.sTyreRimTemp[1] - 273.15D;
      } else {
        return GD_TyreTemperatureFrontRight();
      }
    }

    protected override Double GD_TyreTemperatureFrontRightMiddle() {
      if (NewData.Raw.LastUDPTelemetry != null) {
        return NewData.Raw.LastUDPTelemetry.sTyreLayerTemp[1] - 273.15D;
      } else {
        return GD_TyreTemperatureFrontRight();
      }
    }

    protected override Double GD_TyreTemperatureFrontRightOuter() {
      if (NewData.Raw.LastUDPTelemetry != null) {
        return NewData.Raw.LastUDPTelemetry.sTyreCarcassTemp[1] - 273.15D;
      } else {
        return GD_TyreTemperatureFrontRight();
      }
    }

    protected override Double GD_TyreTemperatureRearLeftInner() {
      if (NewData.Raw.LastUDPTelemetry != null) {
        return NewData.Raw.LastUDPTelemetry.sTyreRimTemp[2] - 273.15D;
      } else {
        return GD_TyreTemperatureRearLeft();
      }
    }

    protected override Double GD_TyreTemperatureRearLeftMiddle() {
      if (NewData.Raw.LastUDPTelemetry != null) {
        return NewData.Raw.LastUDPTelemetry.sTyreLayerTemp[2] - 273.15D;
      } else {
        return GD_TyreTemperatureRearLeft();
      }
    }

    protected override Double GD_TyreTemperatureRearLeftOuter() {
      if (NewData.Raw.LastUDPTelemetry != null) {
        return NewData.Raw.LastUDPTelemetry.sTyreCarcassTemp[2] - 273.15D;
      } else {
        return GD_TyreTemperatureRearLeft();
      }
    }

    protected override Double GD_TyreTemperatureRearRightInner() {
      if (NewData.Raw.LastUDPTelemetry != null) {
        return NewData.Raw.LastUDPTelemetry.sTyreRimTemp[3] - 273.15D;
      } else {
        return GD_TyreTemperatureRearRight();
      }
    }

    protected override Double GD_TyreTemperatureRearRightMiddle() {
      if (NewData.Raw.LastUDPTelemetry != null) {
        return NewData.Raw.LastUDPTelemetry.sTyreLayerTemp[3] - 273.15D;
      } else {
        return GD_TyreTemperatureRearRight();
      }
    }

    protected override Double GD_TyreTemperatureRearRightOuter() {
      if (NewData.Raw.LastUDPTelemetry != null) {
        return NewData.Raw.LastUDPTelemetry.sTyreCarcassTemp[3] - 273.15D;
      } else {
        return GD_TyreTemperatureRearRight();
      }
    }

    [NotAvailable]
    protected override Double GD_TyreDirtFrontLeft() {
      return 0;
    }

    [NotAvailable]
    protected override Double GD_TyreDirtFrontRight() {
      return 0;
    }

    [NotAvailable]
    protected override Double GD_TyreDirtRearLeft() {
      return 0;
    }

    [NotAvailable]
    protected override Double GD_TyreDirtRearRight() {
      return 0;
    }

    protected override Double GD_TyreWearFrontLeft() {
      // The raw wear is inverted into percent remaining, so 0.25 wear gives 75.
      return 100.0f - (NewData.Raw.mTyreWear[0] * 100);
    }

    protected override Double GD_TyreWearFrontRight() {
      return 100.0f - (NewData.Raw.mTyreWear[1] * 100);
    }

    protected override Double GD_TyreWearRearLeft() {
      return 100.0f - (NewData.Raw.mTyreWear[2] * 100);
    }

    protected override Double GD_TyreWearRearRight() {
      return 100.0f - (NewData.Raw.mTyreWear[3] * 100);
    }

    protected override Double GD_TyrePressureFrontLeft() {
      if (NewData.Raw.LastUDPTelemetry != null) {
        //psi
        return NewData.Raw.LastUDPTelemetry.sAirPressure[0] * 0.0001450380 * 1000d;
      } else {
        return 0;
      }
    }

    protected override Double GD_TyrePressureFrontRight() {
      if (NewData.Raw.LastUDPTelemetry != null) {
        //psi
        return NewData.Raw.LastUDPTelemetry.sAirPressure[1] * 0.0001450380 * 1000d;
      } else {
        return 0;
      }
    }

    protected override Double GD_TyrePressureRearLeft() {
      if (NewData.Raw.LastUDPTelemetry != null) {
        //psi
        return NewData.Raw.LastUDPTelemetry.sAirPressure[2] * 0.0001450380 * 1000d;
      } else {
        return 0;
      }
    }

    protected override Double GD_TyrePressureRearRight() {
      if (NewData.Raw.LastUDPTelemetry != null) {
        //psi
        return NewData.Raw.LastUDPTelemetry.sAirPressure[3] * 0.0001450380 * 1000d;
      } else {
        return 0;
      }
    }

    protected override Nullable<TimeSpan> GD_Sector1Time() {
      // Sector 1 time is only reported once the current sector index is past 1 and the stored time
      // is positive.
      if (GD_CurrentSectorIndex() > 1 && NewData.Raw.mCurrentSector1Time > 0) {
        return TimeSpan.FromSeconds(NewData.Raw.mCurrentSector1Time);
      }

      return null;
    }

    protected override Nullable<TimeSpan> GD_Sector2Time() {
      // Reported as a cumulative time: sector 1 plus sector 2, so 30.2 s and 28.5 s give 58.7 s.
      // The guard tests the sector 1 time.
      if (GD_CurrentSectorIndex() > 2 && NewData.Raw.mCurrentSector1Time > 0) {
        return TimeSpan.FromSeconds(NewData.Raw.mCurrentSector2Time + NewData.Raw.mCurrentSector1Time);
      }

      return null;
    }

    protected override PCarsAPIStruct GetNewRawData() {
      // Attaches the latest UDP packets to the sample, so every getter sees the packets that were
      // current when it was read. A property that is null leaves the matching sample field null.
      PCarsAPIStruct tempdata = datareader.GetData();
      tempdata.LastUDPParticipantInfoAdditionnal = LastUDPParticipantInfoAdditionnal;
      tempdata.LastUDPTelemetry = LastUDPTelemetry;
      tempdata.LastUPDParticipants = LastUPDParticipants;
      return tempdata;
    }

    protected override bool IsGamePaused() {
      // A negative viewed-participant index also counts as paused. Clearing the stored packets
      // stops stale UDP data from being attached to later samples, so the getters fall back to
      // shared memory until new packets arrive.
      bool ispaused = ((Enums.eGameState)NewData.Raw.mGameState).HasFlag(Enums.eGameState.GAME_INGAME_PAUSED) || NewData.Raw.mViewedParticipantIndex < 0;

      if (ispaused) {
        LastUPDParticipants = null;
        LastUDPParticipantInfoAdditionnal = null;
        LastUDPTelemetry = null;
      }

      return ispaused;
    }

    protected override bool IsGameRunning() {
      bool isrunning = CheckGameRunning();

      // Clears the stored packets for the same reason when the shared-memory reader is not
      // running.
      if (!isrunning) {
        LastUPDParticipants = null;
        LastUDPParticipantInfoAdditionnal = null;
        LastUDPTelemetry = null;
      }

      return isrunning;
    }

    protected override void PreParseData() { }

    private Boolean CheckGameRunning() {
      if (!datareader.IsRunning) {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Name of the participant last accepted as the player; GetParticipantIndex uses it to find the
    /// player's row when the viewed index changes.
    /// </summary>
    private String oldplayerName;

    private Int32 GetParticipantIndex() {
      // The viewed index is trusted on the first sample, or when the name at the viewed index
      // matches the name at the previous sample's viewed index; that name is then remembered.
      if (data.OldData == null || (
        NewData.Raw.mParticipantData.Length > NewData.Raw.mViewedParticipantIndex && OldData.Raw.mViewedParticipantIndex >= 0 &&
        NewData.Raw.mParticipantData[NewData.Raw.mViewedParticipantIndex].mName == OldData.Raw.mParticipantData[OldData.Raw.mViewedParticipantIndex].mName
      )) {
        oldplayerName = NewData.Raw.mParticipantData[NewData.Raw.mViewedParticipantIndex].mName;
        return NewData.Raw.mViewedParticipantIndex;
      }

      // Otherwise the remembered name is searched for. For example, if the view moves from row 2
      // to row 5 and the player is still named in row 2, this returns 2. It returns -1 when no
      // name has been remembered or no row matches.
      if (oldplayerName != null) {
        for (int x = 0; x < NewData.Raw.mParticipantData.Length; x++) {
          if (NewData.Raw.mParticipantData[x].mName == oldplayerName) {
            return x;
          }
        }
      }

      return -1;
    }

    private void Udplistener_ParticipantInfoStrings(ProjectCarsListener.Packets.sParticipantInfoStrings participantInfoStrings) {
      // Each handler only replaces the stored packet with the newest one; the packet reaches a
      // sample through GetNewRawData.
      LastUPDParticipants = participantInfoStrings;
    }

    private void Udplistener_ParticipantInfoStringsAdditional(ProjectCarsListener.Packets.sParticipantInfoStringsAdditional participantInfoStringsAdditional) {
      LastUDPParticipantInfoAdditionnal = participantInfoStringsAdditional;
    }

    private void Udplistener_Telemetry(ProjectCarsListener.Packets.sTelemetryData telemetry) {
      LastUDPTelemetry = telemetry;
    }

    /// <summary>
    /// FEEDBACK
    /// </summary>
    protected override FeedbackCapabilities GD_GetFeedbackCapabilities() {
      // Declares which feedback channels GD_FeedbackData fills in; gear grinding and wheel speed
      // are declared as unavailable.
      return new FeedbackCapabilities() {
        Brake = true,
        Gear = true,
        GearGrinding = false,
        RPM = true,
        WheelsRumble = true,
        WheelsOnKerbs = true,
        Speed = true,
        SuspensionVelocity = true,
        WheelsSlip = true,
        WheelsRPS = true,
        WheelsSpeed = false,
        Yaw = true,
        Pitch = true,
        Roll = true,
        TCActive = true,
        ABSActive = true,
        Sway = true,
        Surge = true,
        Heave = true,
        LocalVelocity = true,
        HasTrackLength = true,
        HasTrackProgression = true
      };
    }

    protected override FeedbackData GD_FeedbackData() {
      // Feedback needs a previous sample as well as a running game, because suspension velocity is
      // taken from the difference between the two samples.
      Boolean gamerunning = data.GameRunning && data.GameOldData != null;

      FeedbackData fd = new FeedbackData() {
        DefaultMaxSpeed = 150,
      };

      if (gamerunning) {
        fd.TCActive = GD_TCActive();
        fd.ABSActive = GD_ABSActive();
        // The world-velocity speed is scaled by 3.6, as in GD_SpeedKmh.
        fd.GroundSpeed = FeedbackData.ToSpeed(data.GameNewData.Raw.mWorldVelocity) * 3.6;
        // Local velocity is remapped as (-z, -x, -y) of the raw vector.
        fd.LocalVelocity = new LocalVelocity(-NewData.Raw.mLocalVelocity[2], -NewData.Raw.mLocalVelocity[0], -NewData.Raw.mLocalVelocity[1]);

        for (int i = 0; i < 4; i++) {
          // Suspension velocity is the change in tyre height between the two samples divided by
          // the time between them, e.g. 0.004 moving over 0.02 s gives 0.2 per second. If the two
          // packet times are equal it is left at its default.
          fd.SuspensionVelocity[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (data.GameNewData.Raw.mTyreY[i] - data.GameOldData.Raw.mTyreY[i]) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
          // SuspensionVelocityMs receives the same value as SuspensionVelocity.
          fd.SuspensionVelocityMs[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (data.GameNewData.Raw.mTyreY[i] - data.GameOldData.Raw.mTyreY[i]) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
        }

        for (int i = 0; i < 4; i++) {
          // Slip speed is divided by 10, so a raw 5 gives 0.5.
          fd.WheelSlip[i] = (data.GameNewData.Raw.mTyreSlipSpeed[i] / 10);
        }

        for (int i = 0; i < 4; i++) {
          // The wheel rotation sign is flipped, so -12 becomes 12.
          fd.WheelRPS[i] = 0 - data.GameNewData.Raw.mTyreRPS[i];
        }

        for (int i = 0; i < 4; i++) {
          // Works from the terrain's enum member name: RUMBLE, GRASS or GRAVEL in the name sets
          // rumble, and only RUMBLE marks the wheel as on a kerb. A value with no named member
          // prints as digits and matches none of these.
          String terrain = ((Enums.eTerrain)data.GameNewData.Raw.mTerrain[i]).ToString();
          fd.WheelRumble[i] = terrain.Contains("RUMBLE") || terrain.Contains("GRASS") || terrain.Contains("GRAVEL") ? 1 : 0;
          fd.WheelsOnKerbs[i] = terrain.Contains("RUMBLE");
        }
      }

      return fd;
    }
  }
}
