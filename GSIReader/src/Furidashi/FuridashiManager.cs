/*
 * Maps Furidashi telemetry from a reader on port 20782 to common game data. Angles are converted
 * from radians to degrees, and accelerations from g to m/s², with several signs flipped. Feedback
 * derives suspension speed from two consecutive packets and copies one traction-loss value to
 * every wheel. Race state is constant: always in race, never paused or in menus.
 */
using System;


using System.Net.Http;

using Newtonsoft.Json;
using GameReaderCommon;
using TaltaZa;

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
            // The constructor owns the reader on port 20782. GetNewReader creates a separate
            // reader on any port, which its caller must dispose.
            datareader = new FuridashiReader(20782);
        }

        public IDisposable GetNewReader(int port)
        {
            return new FuridashiReader(port);
        }

        public override void Exit()
        {
            datareader.Dispose();
        }

        /// <summary>
        /// 57.295779513082320 is 180/π, so the value turns radians into degrees; 1 rad gives about
        /// 57.3°. Only roll is negated.
        /// </summary>
        protected override double GD_OrientationYaw() => NewData.Raw.headings * 57.295779513082320;
        protected override double GD_OrientationPitch() => NewData.Raw.pitch * 57.295779513082320;
        [NotAvailable]
        protected override double GD_OrientationRoll() => -NewData.Raw.roll * 57.295779513082320;

        /// <summary>
        /// 9.80665 m/s² is one standard gravity, so an input of 0.5 g becomes -4.9 m/s² after
        /// negation.
        /// </summary>
        protected override double? GD_AccelerationSway() =>  -NewData.Raw.acc_latitude * 9.80665;
        protected override double? GD_AccelerationHeave() => -NewData.Raw.acc_vertical * 9.80665;
        protected override double? GD_AccelerationSurge() => -NewData.Raw.acc_longitude * 9.80665;

        protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new Feedback.FeedbackCapabilities()
            {
                Brake = false,
                Throttle = false,
                RPM = true,
                Speed = true,
                YawPitchRoll = true,
                WheelsSlip = true,
                SuspensionVelocity = true,
                Sway = true,
            };
        }

        protected override Feedback.FeedbackData GD_FeedbackData()
        {
            Feedback.FeedbackData results = new Feedback.FeedbackData()
            {
                DefaultMaxSpeed = 100
            };

            // Feedback values are filled only when a previous packet exists and speed is above 1
            // km/h.
            if (data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null)
            {
                if (data.GameOldData != null)
                {
                    // The absolute change per second makes compression and extension both
                    // positive. For example, 0.10 falling to 0.08 over 0.02 s gives 1.0. Equal
                    // packet times give infinity or NaN.
                    results.FrontLeftSuspensionVelocity = Math.Abs(data.GameNewData.Raw.suspension_FL - data.GameOldData.Raw.suspension_FL) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    results.FrontRightSuspensionVelocity = Math.Abs(data.GameNewData.Raw.suspension_FR - data.GameOldData.Raw.suspension_FR) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    results.RearLeftSuspensionVelocity = Math.Abs(data.GameNewData.Raw.suspension_RL - data.GameOldData.Raw.suspension_RL) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    results.RearRightSuspensionVelocity = Math.Abs(data.GameNewData.Raw.suspension_RR - data.GameOldData.Raw.suspension_RR) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                }
                // The packet has a single traction_loss value, and it is used for all four wheels.
                results.WheelSlip[0] = results.WheelSlip[1] = data.GameNewData.Raw.traction_loss;
                results.WheelSlip[2] = results.WheelSlip[3] = data.GameNewData.Raw.traction_loss;
            }
            return results;
        }

        /// <summary>
        /// No maximum RPM is available, so zero is reported.
        /// </summary>
        protected override double GD_MaxRpm() => 0;

        protected override double GD_Rpms() => NewData.Raw.RPM;

        public override FuridashiPacket_GameData_B GetDataSample()
        {
            return new FuridashiPacket_GameData_B();
        }

        /// <summary>
        /// Speed is passed through unscaled as km/h.
        /// </summary>
        protected override double GD_SpeedKmh() => NewData.Raw.speed;

        public override bool IsGameInRace()
        {
            return true;
        }

        protected override FuridashiPacket_GameData_B GetNewRawData()
        {
            return datareader.LatestData;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            return false;
        }

        protected override bool IsGameRunning()
        {
            return datareader.IsRunning;
        }

        protected override void PreParseData()
        {
            return;
        }

        /// <summary>
        /// Gear 0 is neutral and -1 is reverse; other values are shown as their number.
        /// </summary>
        protected override string GD_Gear()
        {
            int gear = NewData.Raw.gear;
            return gear switch
            {
                0 => "N",
                -1 => "R",
                _ => $"{gear}"
            };
        }
    }
}
