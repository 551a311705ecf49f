/*
 * Feeds Fernbus telemetry to the game-manager base. FernbusReader polls in the background.
 * IsGameRunning stores a shallow clone of the reader's LatestData in latestData and reports
 * running when it is non-null; GetNewRawData and IsGameInRace then read that snapshot. The GD_
 * methods map Vehicle fields to standard channels: brake, throttle and clutch are scaled by 100,
 * roll and yaw are negated, and gear text and indicator states are derived.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GSIReader.Fernbus.Models;
using GSIReader.Fernbus.Models.CurrentVehicle;

namespace GSIReader.Fernbus
{
    public class FernbusManager : SimpleGameManagerBase<FernbusWrap, FernbusReader>
    {
        /// <summary>
        /// Snapshot stored by IsGameRunning. GetNewRawData returns whatever was last stored, so it
        /// is current only once IsGameRunning has run for this update.
        /// </summary>
        private FernbusWrap latestData;

        protected override int GD_EngineIgnitionOn() => NewData.Raw.Vehicle.IgnitionEnabled ? 1 : 0;

        protected override int GD_EngineStarted() => NewData.Raw.Vehicle.EngineStarted ? 1 : 0;

        public FernbusManager()
        {
            // The reader is created here but started only in Start, after base.Start.
            datareader = new FernbusReader();
        }

        /// <summary>
        /// Stops polling without disposing the reader.
        /// </summary>
        public override void Exit() => datareader.Stop();

        public override void Start()
        {
            base.Start();
            datareader.Start();
        }


        [NotAvailable]
        protected override double? GD_AccelerationSway() => null;

        [NotAvailable]
        protected override double? GD_AccelerationHeave() => null;

        [NotAvailable]
        protected override double? GD_AccelerationSurge() => null;

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual) => new FeedbackCapabilities
        {
            Brake = true,
            Gear = true,
            GearGrinding = false,
            RPM = true,
            WheelsRumble = false,
            Speed = true,
            SuspensionVelocity = true,
            WheelsSlip = false,
            WheelsRPS = false,
            WheelsSpeed = false,
            Yaw = true,
            Pitch = true,
            Roll = true,
            LocalVelocity = false
        };

        protected override FeedbackData GD_FeedbackData()
        {
            var feedbackData = new FeedbackData
            {
                DefaultMaxSpeed = 150
            };
            // Values are filled only when the game is running and a previous sample exists;
            // otherwise only DefaultMaxSpeed is set.
            var res = data.GameRunning && data.GameOldData != null;

            if (res)
            {
                var vehicle = NewData.Raw.Vehicle;
                // Only exactly four wheels are handled; any other count leaves the suspension
                // velocities unset.
                if (vehicle.Wheels != null && vehicle.Wheels.Length == 4)
                {
                    var dt = (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    for (int i = 0; i < 4; i++)
                    {
                        // Raw per-sample change in suspension travel, taken from the game's own
                        // current and previous values rather than from two packets.
                        feedbackData.SuspensionVelocity[i] =
                            vehicle.Wheels[i].CurrentSuspension - vehicle.Wheels[i].PreviousSuspension;
                        // Same delta per second of packet time, e.g. 0.02 over 0.015 s gives about
                        // 1.33; equal packet times give 0.
                        feedbackData.SuspensionVelocityMs[i] = dt != 0 ? (vehicle.Wheels[i].CurrentSuspension -
                                                               vehicle.Wheels[i].PreviousSuspension) / dt : 0;
                    }
                }
            }

            return feedbackData;
        }

        protected override double GD_OrientationPitch() => NewData.Raw.Vehicle.Rotation.Pitch;

        /// <summary>
        /// Roll and yaw are sign-flipped; pitch passes through unchanged.
        /// </summary>
        protected override double GD_OrientationRoll() => -NewData.Raw.Vehicle.Rotation.Roll;

        protected override double GD_OrientationYaw() => -NewData.Raw.Vehicle.Rotation.Yaw;

        protected override double GD_SpeedKmh() => NewData.Raw.Vehicle.Speed;

        public override int GD_TurnIndicatorLeft()
        {
            // Left is on only when IndicatorState is zero or negative and IndicatorValue is
            // positive. For example, state -1 with value 1 gives left 1 and right 0, while state 0
            // with value 1 lights both.
            if (NewData.Raw.Vehicle.IndicatorState > 0 || NewData.Raw.Vehicle.IndicatorValue <= 0)
            {
                return 0;
            }

            return 1;
        }

        public override int GD_TurnIndicatorRight()
        {
            if (NewData.Raw.Vehicle.IndicatorState < 0 || NewData.Raw.Vehicle.IndicatorValue <= 0)
            {
                return 0;
            }

            return 1;
        }

        protected override string GD_Gear()
        {
            // -1 reads "R", 0 reads "N", and any other value reads as its number, e.g. 3 gives "3"
            // and -2 gives "-2".
            switch (NewData.Raw.Vehicle.Gearbox.CurrentGear)
            {
                case -1:
                    return "R";
                case 0:
                    return "N";
                default:
                    return $"{NewData.Raw.Vehicle.Gearbox.CurrentGear}";
            }
        }

        protected override int GD_MaxGears() => (int)NewData.Raw.Vehicle.Gearbox.GearCount;

        protected override double GD_MaxRpm() => NewData.Raw.Vehicle.MaxRpm;

        protected override double GD_Rpms() => NewData.Raw.Vehicle.Rpm;

        protected override double GD_Fuel() => NewData.Raw.Vehicle.CurrentFuel;

        protected override double GD_MaxFuel() => NewData.Raw.Vehicle.MaxFuel;

        protected override double GD_Throttle() => NewData.Raw.Vehicle.Throttle * 100;

        protected override string GD_CarModel() => NewData.Raw.Vehicle.ActorName;

        /// <summary>
        /// For example, a Brake of 0.35 becomes 35.
        /// </summary>
        protected override double GD_Brake() => NewData.Raw.Vehicle.Brake * 100;

        protected override double GD_Clutch() => NewData.Raw.Vehicle.Gearbox.Clutch * 100;

        /// <summary>
        /// Builds an empty structure with fixed array lengths (ten stops, twenty buttons, four
        /// wheels) and leaves every slot at its default.
        /// </summary>
        public override FernbusWrap GetDataSample() => new FernbusWrap
        {
            Mission = new Mission
            {
                Stops = new Stop[10]
            },
            Player = new Player(),
            Vehicle = new Vehicle
            {
                Wheels = new Wheel[4],
                Buttons = new Button[20],
                Gearbox = new Gearbox()
            },
            World = new World()
        };

        protected override double GD_WaterTemperature() => NewData.Raw.Vehicle.EngineTemperature;

        /// <summary>
        /// False when the snapshot has no Vehicle. latestData itself must already be non-null.
        /// </summary>
        public override bool IsGameInRace() => latestData.Vehicle is Vehicle;

        protected override FernbusWrap GetNewRawData() => latestData;

        protected override bool IsGameInMenus() => false;

        protected override bool IsGamePaused() => false;

        protected override double GD_Handbrake() => NewData.Raw.Vehicle.FixingBrake ? 100 : 0;

        protected override bool IsGameRunning()
        {
            // Clone copies only the wrapper, which freezes the four model references while the
            // reader keeps replacing them on its own wrapper. The result is null whenever the last
            // poll failed.
            latestData = datareader.LatestData?.Clone();

            return latestData != null;
        }

        protected override void PreParseData() { }
    }
}
