/*
 * Turns Furidashi UDP telemetry into the shared game data. A FuridashiReader fills LatestData,
 * each poll takes that as the raw sample, and the GD_ overrides convert its angles, accelerations,
 * gear and suspension travel. Game state is simplified: the game counts as running while the
 * reader runs, is always in a race, and is never paused or in menus. Values the packet doesn't
 * carry are returned as 0.
 */
using GameReaderCommon;
using GameReaderCommon.UDP;
using System;

namespace GSIReader.Furidashi
{
    public class FuridashiManager : SimpleGameManagerBase<FuridashiPacket_GameData_B, FuridashiReader>, IUDPGame
    {
        protected override int GD_MaxGears() => 0;

        [NotAvailable]
        public override int GD_TurnIndicatorLeft() => 0;

        [NotAvailable]
        public override int GD_TurnIndicatorRight() => 0;

        [NotAvailable]
        protected override double GD_ERSMax() => 0;

        [NotAvailable]
        protected override double GD_ERSStored() => 0;

        public FuridashiManager() : base()
        {
            // The reader is created together with the manager and released in Exit. GetNewRawData
            // and IsGameRunning both read from it.
            datareader = new FuridashiReader(20782);
        }

        /// <summary>
        /// Builds a separate reader on the given port. That reader is not stored here, so whoever
        /// receives it must dispose it.
        /// </summary>
        public IDisposable GetNewReader(int port) => new FuridashiReader(port);

        public override void Exit()
        {
            datareader?.Dispose();
        }

        /// <summary>
        /// Converts radians to degrees, so a heading of π/2 gives 90.
        /// </summary>
        protected override double GD_OrientationYaw() => NewData.Raw.headings * (180 / Math.PI);

        protected override double GD_OrientationPitch() => NewData.Raw.pitch * (180 / Math.PI);

        /// <summary>
        /// Roll is negated as well as converted, so 0.1 rad becomes about -5.73 degrees.
        /// </summary>
        [NotAvailable]
        protected override double GD_OrientationRoll() => -NewData.Raw.roll * (180 / Math.PI);

        /// <summary>
        /// Scales by standard gravity and flips the sign, so an acc_latitude of 0.5 gives about
        /// -4.90. Heave and surge below follow the same rule.
        /// </summary>
        protected override double? GD_AccelerationSway() => -NewData.Raw.acc_latitude * 9.80665;

        protected override double? GD_AccelerationHeave() => -NewData.Raw.acc_vertical * 9.80665;

        protected override double? GD_AccelerationSurge() => -NewData.Raw.acc_longitude * 9.80665;

        /// <summary>
        /// Brake, throttle and local velocity are marked unavailable. Wheel slip and suspension
        /// velocity, both computed in GD_FeedbackData, are offered, but wheel slip is kept out of
        /// motion output.
        /// </summary>
        protected override GameReaderCommon.Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            GameReaderCommon.Feedback.FeedbackCapabilities result = new GameReaderCommon.Feedback.FeedbackCapabilities();
            result.Brake = false;
            result.Throttle = false;
            result.RPM = true;
            result.Speed = true;
            result.Yaw = true;
            result.Pitch = true;
            result.Roll = true;
            result.WheelsSlip = true;
            result.SuspensionVelocity = true;
            result.Sway = true;
            result.Surge = true;
            result.Heave = true;
            result.Gear = true;
            result.LocalVelocity = false;
            result.AllowWheelsSlipInMotion = false;
            return result;
        }

        protected override GameReaderCommon.Feedback.FeedbackData GD_FeedbackData()
        {
            GameReaderCommon.Feedback.FeedbackData result = new GameReaderCommon.Feedback.FeedbackData();
            result.DefaultMaxSpeed = 100;
            // Suspension velocity needs a running game and a previous sample to take a difference
            // from. Without either, only DefaultMaxSpeed is set.
            if (data.GameRunning && data.GameOldData != null)
            {
                // Absolute travel change divided by the time between packets; 0.01 over 0.02 s
                // gives 0.5 per second. Equal packet times give 0.
                double dt = (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                result.FrontLeftSuspensionVelocity = data.GameOldData != null && dt != 0 ? Math.Abs(data.GameNewData.Raw.suspension_FL - data.GameOldData.Raw.suspension_FL) / dt : 0;
                result.FrontRightSuspensionVelocity = data.GameOldData != null && dt != 0 ? Math.Abs(data.GameNewData.Raw.suspension_FR - data.GameOldData.Raw.suspension_FR) / dt : 0;
                result.RearLeftSuspensionVelocity = data.GameOldData != null && dt != 0 ? Math.Abs(data.GameNewData.Raw.suspension_RL - data.GameOldData.Raw.suspension_RL) / dt : 0;
                result.RearRightSuspensionVelocity = data.GameOldData != null && dt != 0 ? Math.Abs(data.GameNewData.Raw.suspension_RR - data.GameOldData.Raw.suspension_RR) / dt : 0;
                // All four wheels get the same single traction_loss value.
                result.WheelSlip[0] = result.WheelSlip[1] = result.WheelSlip[2] = result.WheelSlip[3] = data.GameNewData.Raw.traction_loss;
            }
            return result;
        }

        /// <summary>
        /// The packet gives no maximum RPM or gear count, so both report 0.
        /// </summary>
        protected override double GD_MaxRpm() => 0;

        protected override double GD_Rpms() => NewData.Raw.RPM;

        public override FuridashiPacket_GameData_B GetDataSample() => new FuridashiPacket_GameData_B();

        protected override double GD_SpeedKmh() => NewData.Raw.speed;

        public override bool IsGameInRace() => true;

        protected override FuridashiPacket_GameData_B GetNewRawData() => datareader.LatestData;

        protected override bool IsGameInMenus() => false;

        protected override bool IsGamePaused() => false;

        protected override bool IsGameRunning() => datareader.IsRunning;

        protected override void PreParseData() { }

        /// <summary>
        /// A gear of 0 maps to N and -1 maps to R. Any other value prints as its number, so 3 gives
        /// "3" and -2 gives "-2".
        /// </summary>
        protected override string GD_Gear()
        {
            var gear = NewData.Raw.gear;
            if (gear == 0) return "N";
            if (gear == -1) return "R";
            return gear.ToString();
        }
    }
}
