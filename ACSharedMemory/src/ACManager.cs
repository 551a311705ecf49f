using ACSharedMemory.AC.Reader;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;

namespace ACSharedMemory
{
    /// <summary>
    /// Reader for Assetto Corsa: its three shared pages (physics, graphics, static), read when the
    /// game process runs and its graphics page keeps changing. The SimHub app that
    /// ACInstallManager installs is turned on in the game's python.ini.
    /// </summary>
    [GameInstallManager(typeof(ACInstallManager))]
    public class ACManager : SimpleGameManagerBase<ACRawData, ACSharedMemoryGroupReader>
    {
        public ACManager()
        {
            datareader = new ACSharedMemoryGroupReader();
            // The game's executables, as ACHelper lists them.
            AddProcessNames(new[] { "acs", "acs_x86", "acs_pro", "acs_dmm" });
        }

        public ACRawData LastData { get; private set; }

        /// <summary>
        /// MinValue keeps the game "not running" until the packet id has changed at least once.
        /// </summary>
        private DateTime lastPacketIdChange = DateTime.MinValue;
        /// <summary>
        /// Null on the first read, so the first packet id seen does not count as a change.
        /// </summary>
        private int? lastPacketId;

        /// <summary>
        /// Reads the pages into fresh structs and leaves LastData untouched.
        /// </summary>
        public override ACRawData GetDataSample()
        {
            var physics = new AC.MMFModels.Physics();
            SharedMemoryHelper.FillSharedMemory(ref physics);
            var graphics = new AC.MMFModels.Graphics();
            SharedMemoryHelper.FillSharedMemory(ref graphics);
            var staticInfo = new StaticInfo();
            SharedMemoryHelper.FillSharedMemory(ref staticInfo);
            return new ACRawData { Physics = physics, Graphics = graphics, StaticInfo = staticInfo };
        }

        protected override ACRawData GetNewRawData() => LastData;

        /// <summary>
        /// Running while the process exists, the pages open, the graphics packet id moved in the
        /// last 10 seconds and the game is not in its menus.
        /// </summary>
        protected override bool IsGameRunning()
        {
            // || short-circuits, so the pages are not opened while the game process is absent.
            if (GetGameProcess() == null || !datareader.TryOpenDebounced())
            {
                return false;
            }
            // GetNewRawData hands out this same read, so the running check and the parsed data
            // always agree.
            LastData = datareader.ReadAll();
            if (LastData.Graphics.PacketId != lastPacketId && lastPacketId != null)
            {
                lastPacketIdChange = DateTime.UtcNow;
            }
            lastPacketId = LastData.Graphics.PacketId;
            // If the id last moved at time t, the game counts as running until t + 10 s, and only
            // while the status is not AC_OFF.
            return lastPacketIdChange > DateTime.UtcNow.AddSeconds(-10) && LastData.Graphics.Status != AC_STATUS.AC_OFF;
        }

        /// <summary>
        /// A paused session still counts as in race.
        /// </summary>
        public override bool IsGameInRace() => NewData.Raw.Graphics.Status == AC_STATUS.AC_LIVE || NewData.Raw.Graphics.Status == AC_STATUS.AC_PAUSE;

        protected override bool IsGamePaused() => NewData.Raw.Graphics.Status == AC_STATUS.AC_PAUSE;

        protected override bool IsGameInMenus() => false;

        protected override void PreParseData()
        {
        }

        public override void Exit()
        {
            datareader?.Dispose();
        }

        /// <summary>
        /// Pitch and yaw come out as the page's sign in degrees (0.1 rad → 5.73°). Roll is negated
        /// (0.1 rad → -5.73°).
        /// </summary>
        protected override double GD_OrientationPitch() => -GeometryUtilities.RadianToDegree(-NewData.Raw.Physics.Pitch);

        protected override double GD_OrientationRoll() => GeometryUtilities.RadianToDegree(-NewData.Raw.Physics.Roll);

        protected override double GD_OrientationYaw() => -GeometryUtilities.RadianToDegree(-NewData.Raw.Physics.Heading);

        // Accelerations come in g; 9.80665 turns them into m/s², with the surge axis reversed.
        protected override double? GD_AccelerationSway() => NewData.Raw.Physics.AccG[0] * 9.80665;

        protected override double? GD_AccelerationHeave() => NewData.Raw.Physics.AccG[1] * 9.80665;

        /// <summary>
        /// For example, AccG[2] = 0.5 gives -4.903 m/s².
        /// </summary>
        protected override double? GD_AccelerationSurge() => -NewData.Raw.Physics.AccG[2] * 9.80665;

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual) => new FeedbackCapabilities
        {
            Brake = true,
            Gear = true,
            RPM = true,
            Speed = true,
            WheelsSlip = true,
            Yaw = true,
            Pitch = true,
            Roll = true,
            Sway = true,
            Surge = true,
            Heave = true,
        };

        protected override FeedbackData GD_FeedbackData()
        {
            var d = new FeedbackData { DefaultMaxSpeed = 150 };
            // Copies exactly four wheels, in the page's index order.
            for (int i = 0; i < 4; i++)
            {
                d.WheelSlip[i] = NewData.Raw.Physics.WheelSlip[i];
            }
            return d;
        }

        protected override double GD_SpeedKmh() => NewData.Raw.Physics.SpeedKmh;

        protected override double GD_Rpms() => NewData.Raw.Physics.Rpms;

        protected override double GD_MaxRpm() => NewData.Raw.StaticInfo.MaxRpm;

        protected override string GD_Gear() => ACCManager.GetGear(NewData.Raw.Physics.Gear);

        /// <summary>
        /// The page gives 0..1, so 0.5 becomes 50.
        /// </summary>
        protected override double GD_Throttle() => NewData.Raw.Physics.Gas * 100.0;

        protected override double GD_Brake() => NewData.Raw.Physics.Brake * 100.0;

        /// <summary>The page gives 1 with the clutch engaged; the pedal is the reverse.</summary>
        protected override double GD_Clutch() => 100.0 - NewData.Raw.Physics.Clutch * 100.0;

        protected override double GD_Fuel() => NewData.Raw.Physics.Fuel;

        protected override double GD_MaxFuel() => NewData.Raw.StaticInfo.MaxFuel;

        protected override double GD_Turbo() => NewData.Raw.Physics.Turbo;

        /// <summary>
        /// Any positive level counts as active.
        /// </summary>
        protected override int GD_ABSActive() => NewData.Raw.Physics.Abs > 0f ? 1 : 0;

        protected override int GD_TCActive() => NewData.Raw.Physics.TC > 0f ? 1 : 0;

        protected override int GD_PitLimiterOn() => NewData.Raw.Physics.PitLimiterOn > 0 ? 1 : 0;

        protected override double GD_AirTemperature() => NewData.Raw.Physics.AirTemp;

        protected override double GD_RoadTemperature() => NewData.Raw.Physics.RoadTemp;

        protected override string GD_CarModel() => NewData.Raw.StaticInfo.CarModel;

        protected override string GD_TrackName() => NewData.Raw.StaticInfo.Track;

        /// <summary>
        /// An empty configuration is reported as null rather than "".
        /// </summary>
        protected override string GD_TrackConfig() => string.IsNullOrEmpty(NewData.Raw.StaticInfo.TrackConfiguration) ? null : NewData.Raw.StaticInfo.TrackConfiguration;

        protected override double GD_TrackLength() => NewData.Raw.StaticInfo.TrackSPlineLength;

        protected override double GD_TrackPositionPercent() => NewData.Raw.Graphics.NormalizedCarPosition;

        protected override int GD_CompletedLaps() => NewData.Raw.Graphics.CompletedLaps;

        protected override int GD_TotalLaps() => NewData.Raw.Graphics.NumberOfLaps;

        protected override int GD_Position() => NewData.Raw.Graphics.Position;

        /// <summary>The page counts sectors from 0.</summary>
        protected override int GD_CurrentSectorIndex() => NewData.Raw.Graphics.CurrentSectorIndex + 1;

        protected override int GD_IsInPit() => NewData.Raw.Graphics.IsInPit > 0 ? 1 : 0;

        protected override int GD_IsInPitLane() => NewData.Raw.Graphics.IsInPitLane > 0 ? 1 : 0;

        // Lap times of 214748300 ms and more stand for "no time".
        protected override TimeSpan GD_CurrentLapTime() => TimeSpanFromMilliseconds(NewData.Raw.Graphics.iCurrentTime >= 214748300 ? 0 : NewData.Raw.Graphics.iCurrentTime);

        protected override TimeSpan GD_LastLapTime() => TimeSpanFromMilliseconds(NewData.Raw.Graphics.iLastTime >= 214748300 ? 0 : NewData.Raw.Graphics.iLastTime);

        protected override TimeSpan GD_BestLapTime() => TimeSpanFromMilliseconds(NewData.Raw.Graphics.iBestTime >= 214748300 ? 0 : NewData.Raw.Graphics.iBestTime);

        protected override TimeSpan GD_SessionTimeLeft() => TimeSpanFromMilliseconds(NewData.Raw.Graphics.SessionTimeLeft);

        /// <summary>
        /// "AC_PRACTICE" becomes "PRACTICE". An undefined value comes through as its number.
        /// </summary>
        protected override string GD_SessionTypeName() => NewData.Raw.Graphics.Session.ToString().Replace("AC_", "");

        protected override int GD_Flag_Blue() => NewData.Raw.Graphics.Flag == AC_FLAGS.AC_BLUE_FLAG ? 1 : 0;

        protected override int GD_Flag_Yellow() => NewData.Raw.Graphics.Flag == AC_FLAGS.AC_YELLOW_FLAG ? 1 : 0;

        protected override int GD_Flag_Black() => NewData.Raw.Graphics.Flag == AC_FLAGS.AC_BLACK_FLAG ? 1 : 0;

        protected override int GD_Flag_White() => NewData.Raw.Graphics.Flag == AC_FLAGS.AC_WHITE_FLAG ? 1 : 0;

        protected override int GD_Flag_Checkered() => NewData.Raw.Graphics.Flag == AC_FLAGS.AC_CHECKERED_FLAG ? 1 : 0;

        /// <summary>
        /// Index 0..3 maps to front left, front right, rear left, rear right here and in the
        /// getters that follow.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeft() => NewData.Raw.Physics.TyreCoreTemperature[0];

        protected override double GD_TyreTemperatureFrontRight() => NewData.Raw.Physics.TyreCoreTemperature[1];

        protected override double GD_TyreTemperatureRearLeft() => NewData.Raw.Physics.TyreCoreTemperature[2];

        protected override double GD_TyreTemperatureRearRight() => NewData.Raw.Physics.TyreCoreTemperature[3];

        protected override double GD_TyrePressureFrontLeft() => NewData.Raw.Physics.WheelsPressure[0];

        protected override double GD_TyrePressureFrontRight() => NewData.Raw.Physics.WheelsPressure[1];

        protected override double GD_TyrePressureRearLeft() => NewData.Raw.Physics.WheelsPressure[2];

        protected override double GD_TyrePressureRearRight() => NewData.Raw.Physics.WheelsPressure[3];

        protected override double GD_TyreWearFrontLeft() => NewData.Raw.Physics.TyreWear[0];

        protected override double GD_TyreWearFrontRight() => NewData.Raw.Physics.TyreWear[1];

        protected override double GD_TyreWearRearLeft() => NewData.Raw.Physics.TyreWear[2];

        protected override double GD_TyreWearRearRight() => NewData.Raw.Physics.TyreWear[3];

        /// <summary>
        /// A new array on each call, so callers cannot change the raw data through it.
        /// </summary>
        protected override double[] GD_CarCoordinates() => new double[] { NewData.Raw.Graphics.CarCoordinates[0], NewData.Raw.Graphics.CarCoordinates[1], NewData.Raw.Graphics.CarCoordinates[2] };
    }
}
