/*
 * Generic manager for any packet type implementing IForzaPacket. Each value is read from the
 * current raw packet through either GetDash() or GetCommon(), then scaled, negated or converted
 * for the manager base. A subclass picks T and may override PacketLength, which GetNewReader
 * passes to the ForzaReader it builds; that reader then supplies LatestData and the running flag.
 * The constructor can enable network loopback for a UWP app found by display name, and it persists
 * that only with elevated rights. GD_FeedbackData is the only method that combines two frames,
 * turning suspension travel changes into speeds over the PacketTime gap.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GameReaderCommon.UDP;
using System;
using System.Linq;
using System.Windows;
using TaltaZa;
using TaltaZa.Loopback;

namespace GSIReader.ForzaMotorsport7
{
    /// <summary>
    /// T needs a public parameterless constructor because GetDataSample builds one with new T().
    /// </summary>
    public abstract class ForzaManager<T> : SimpleGameManagerBase<T, ForzaReader<T>>, IUDPGame, IGameManager, ICarManager, IUDPForward 
        where T : IForzaPacket, new()
    {

        protected override int GD_MaxGears()
        {
            return 0;
        }

        protected override double GD_Handbrake()
        {
            // Maps the 0–255 byte onto 0–100, so 128 gives about 50.2.
            return 100.0 / 255.0 * NewData.Raw.GetDash().HandBrake;
        }

        protected override double GD_Turbo()
        {
            // Boost is multiplied by a fixed factor, so a raw 10 gives 0.689476.
            return NewData.Raw.GetDash().Boost * 0.0689476;
        }

        [NotAvailable]
        public override int GD_TurnIndicatorLeft()
        {
            return 0; // unknown
        }

        [NotAvailable]
        public override int GD_TurnIndicatorRight()
        {
            return 0; // unknown
        }

        /// <summary>
        /// The length handed to each new reader, 0 unless a subclass overrides it.
        /// </summary>
        protected virtual int PacketLength => 0;

        public IDisposable GetNewReader(int port)
        {
            // Builds a new reader on every call, and the caller owns and disposes it.
            return new ForzaReader<T>(port, PacketLength);
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {

            // The contextual flag is ignored, so every call returns the same channel set.
            return new FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                GearGrinding = false, // unknown
                RPM = true,
                WheelsRumble = true,
                WheelsOnKerbs = true,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = true,
                WheelsRPS = true,
                WheelsSpeed = false, // unknown
                Yaw = true,
                Pitch = true,
                Roll = true,
                Sway = true,
                Surge = true,
                Heave = true,
                GroundSpeed = true,
                LocalVelocity = true
            };


        }

        protected override double? GD_GroundSpeedKmH()
        {
            var x = data.GameNewData.Raw.GetCommon().VelocityX;
            var y = data.GameNewData.Raw.GetCommon().VelocityY;
            var z = data.GameNewData.Raw.GetCommon().VelocityZ;
            // The ToSpeed result of the three common-section velocity components is multiplied by
            // 3.6, so 20 gives 72.
            return FeedbackData.ToSpeed(x, y, z) * 3.6;
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // Suspension speed needs a previous frame, so nothing is filled in unless the game is
            // running and an old packet exists. In that case only DefaultMaxSpeed is assigned
            // here.
            bool dataAvailable = data.GameRunning && data.GameOldData != null;

            FeedbackData output = new FeedbackData()
            {
                DefaultMaxSpeed = 150.0, // SAFE DEFAULT MAX SPEED IF NONE IS GIVEN
            };

            if (dataAvailable)
            {

                // SUSPENSION
                var delta = ((float)(data.GameNewData.Raw.GetCommon().TimestampMS - data.GameOldData.Raw.GetCommon().TimestampMS)) / 1000;
                // SHOULD NOT BE 0
                if (delta > 0 && data.NewData.PacketTime != data.OldData.PacketTime)
                {
                    // Runs only when the packet timestamps advanced and PacketTime differs,
                    // because the PacketTime gap is the divisor; the timestamp delta is used only
                    // in that check. For a 20 ms gap (0.02 s) and travel going from 0.50 to 0.52:
                    // 0.02 / 0.02 × 1000 = 1000.
                    output.SuspensionVelocity[FeedbackData.FRONT_LEFT_WHEEL] = (
                        data.GameNewData.Raw.GetCommon().NormalizedSuspensionTravelFrontLeft - data.GameOldData.Raw.GetCommon().NormalizedSuspensionTravelFrontLeft)
                        / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds * 1000;
                    output.SuspensionVelocity[FeedbackData.FRONT_RIGHT_WHEEL] = (
                                data.GameNewData.Raw.GetCommon().NormalizedSuspensionTravelFrontRight - data.GameOldData.Raw.GetCommon().NormalizedSuspensionTravelFrontRight)
                        / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds * 1000;
                    output.SuspensionVelocity[FeedbackData.REAR_LEFT_WHEEL] = (
                                data.GameNewData.Raw.GetCommon().NormalizedSuspensionTravelRearLeft - data.GameOldData.Raw.GetCommon().NormalizedSuspensionTravelRearLeft)
                        / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds * 1000;
                    output.SuspensionVelocity[FeedbackData.REAR_RIGHT_WHEEL] = (
                                data.GameNewData.Raw.GetCommon().NormalizedSuspensionTravelRearRight - data.GameOldData.Raw.GetCommon().NormalizedSuspensionTravelRearRight)
                        / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds * 1000;

                    // ALTERNATIVE METHOD : USE PHYSICS VALS TO OBTAIN MS UNITS OF SUSPENSION SPEED
                    output.SuspensionVelocityMs[FeedbackData.FRONT_LEFT_WHEEL] = data.GameNewData.Raw.GetCommon().SuspensionTravelMetersFrontLeft *
                                (data.GameNewData.Raw.GetCommon().NormalizedSuspensionTravelFrontLeft - data.GameOldData.Raw.GetCommon().NormalizedSuspensionTravelFrontLeft) 
                        / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    // This meters variant multiplies the current SuspensionTravelMeters by the
                    // normalized change over the same gap, without the ×1000. With travel 0.1 and
                    // the figures above, the result is 0.1.
                    output.SuspensionVelocityMs[FeedbackData.FRONT_RIGHT_WHEEL] = data.GameNewData.Raw.GetCommon().SuspensionTravelMetersFrontRight *
                                (data.GameNewData.Raw.GetCommon().NormalizedSuspensionTravelFrontRight - data.GameOldData.Raw.GetCommon().NormalizedSuspensionTravelFrontRight) 
                        / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    output.SuspensionVelocityMs[FeedbackData.REAR_LEFT_WHEEL] = data.GameNewData.Raw.GetCommon().SuspensionTravelMetersRearLeft *
                                (data.GameNewData.Raw.GetCommon().NormalizedSuspensionTravelRearLeft - data.GameOldData.Raw.GetCommon().NormalizedSuspensionTravelRearLeft) 
                        / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    output.SuspensionVelocityMs[FeedbackData.REAR_RIGHT_WHEEL] = data.GameNewData.Raw.GetCommon().SuspensionTravelMetersRearRight *
                                (data.GameNewData.Raw.GetCommon().NormalizedSuspensionTravelRearRight - data.GameOldData.Raw.GetCommon().NormalizedSuspensionTravelRearRight) 
                        / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                }
                else
                {
                    // Without a positive game-time gap, or with equal packet times, the previous
                    // frame's velocities are kept.
                    output.SuspensionVelocity = base.OldData.FeedbackData.SuspensionVelocity;
                    output.SuspensionVelocityMs = base.OldData.FeedbackData.SuspensionVelocityMs;
                }

                // Combined slip is copied unchanged for each wheel.
                output.WheelSlip[FeedbackData.FRONT_LEFT_WHEEL] = data.GameNewData.Raw.GetCommon().TireCombinedSlipFrontLeft;
                output.WheelSlip[FeedbackData.FRONT_RIGHT_WHEEL] = data.GameNewData.Raw.GetCommon().TireCombinedSlipFrontRight;
                output.WheelSlip[FeedbackData.REAR_LEFT_WHEEL] = data.GameNewData.Raw.GetCommon().TireCombinedSlipRearLeft;
                output.WheelSlip[FeedbackData.REAR_RIGHT_WHEEL] = data.GameNewData.Raw.GetCommon().TireCombinedSlipRearRight;

                // Rumble takes the larger of the rumble-strip value and puddle depth, so puddles
                // also rumble.
                output.WheelRumble[FeedbackData.FRONT_LEFT_WHEEL] = Math.Max(data.GameNewData.Raw.GetCommon().WheelOnRumbleStripFrontLeft, data.GameNewData.Raw.GetCommon().WheelInPuddleDepthFrontLeft);
                output.WheelRumble[FeedbackData.FRONT_RIGHT_WHEEL] = Math.Max(data.GameNewData.Raw.GetCommon().WheelOnRumbleStripFrontRight, data.GameNewData.Raw.GetCommon().WheelInPuddleDepthFrontRight);
                output.WheelRumble[FeedbackData.REAR_LEFT_WHEEL] = Math.Max(data.GameNewData.Raw.GetCommon().WheelOnRumbleStripRearLeft, data.GameNewData.Raw.GetCommon().WheelInPuddleDepthRearLeft);
                output.WheelRumble[FeedbackData.REAR_RIGHT_WHEEL] = Math.Max(data.GameNewData.Raw.GetCommon().WheelOnRumbleStripRearRight, data.GameNewData.Raw.GetCommon().WheelInPuddleDepthRearRight);

                // Only rumble strips count as kerbs, with any positive value meaning contact.
                output.WheelsOnKerbs[FeedbackData.FRONT_LEFT_WHEEL] = data.GameNewData.Raw.GetCommon().WheelOnRumbleStripFrontLeft > 0;
                output.WheelsOnKerbs[FeedbackData.FRONT_RIGHT_WHEEL] = data.GameNewData.Raw.GetCommon().WheelOnRumbleStripFrontRight > 0;
                output.WheelsOnKerbs[FeedbackData.REAR_LEFT_WHEEL] = data.GameNewData.Raw.GetCommon().WheelOnRumbleStripRearLeft > 0;
                output.WheelsOnKerbs[FeedbackData.REAR_RIGHT_WHEEL] = data.GameNewData.Raw.GetCommon().WheelOnRumbleStripRearRight > 0;

                // Radians per second divided by 2π gives revolutions per second, so 62.83 gives
                // about 10.
                output.WheelRPS[FeedbackData.FRONT_LEFT_WHEEL] = data.GameNewData.Raw.GetCommon().WheelRotationSpeedFrontLeft / (2.0f * Math.PI);
                output.WheelRPS[FeedbackData.FRONT_RIGHT_WHEEL] = data.GameNewData.Raw.GetCommon().WheelRotationSpeedFrontRight / (2.0f * Math.PI);
                output.WheelRPS[FeedbackData.REAR_LEFT_WHEEL] = data.GameNewData.Raw.GetCommon().WheelRotationSpeedRearLeft / (2.0f * Math.PI);
                output.WheelRPS[FeedbackData.REAR_RIGHT_WHEEL] = data.GameNewData.Raw.GetCommon().WheelRotationSpeedRearRight / (2.0f * Math.PI);

                // The common-section velocity is passed in Z, X, Y order.
                output.LocalVelocity = new LocalVelocity(data.GameNewData.Raw.GetCommon().VelocityZ, data.GameNewData.Raw.GetCommon().VelocityX, data.GameNewData.Raw.GetCommon().VelocityY);
            }

            return output;

        }

        protected override string GD_CarModel()
        {
            // The model string is built from the ordinal without any name lookup, so 2345 gives
            // "Car_2345".
            return $"Car_{NewData.Raw.GetCommon().CarOrdinal}";
        }

        protected override double GD_OrientationPitch()
        {
            // Converts radians to degrees with the sign flipped, so 0.1 rad gives about −5.73°.
            // Roll is flipped too, but yaw is not.
            return -GeometryUtilities.RadianToDegree(NewData.Raw.GetCommon().Pitch);
        }

        protected override double GD_OrientationRoll()
        {
            return -GeometryUtilities.RadianToDegree(NewData.Raw.GetCommon().Roll);
        }

        protected override double GD_OrientationYaw()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.GetCommon().Yaw);
        }

        protected override double? GD_AccelerationSway()
        {
            // Every acceleration axis is negated: X as sway, Z as surge and Y as heave.
            return -NewData.Raw.GetCommon().AccelerationX;
        }

        protected override double? GD_AccelerationSurge()
        {
            return -NewData.Raw.GetCommon().AccelerationZ;
        }

        protected override double? GD_AccelerationHeave()
        {
            return -NewData.Raw.GetCommon().AccelerationY;
        }

        /// <summary>
        /// A null name skips loopback handling entirely.
        /// </summary>
        public ForzaManager(string loopbackName)
        {
            // AUTHORIZING NETWORK COMMS ON UWP APPS
            if (loopbackName != null)
            {
                try
                {


                    UWPLoopUtil util = new UWPLoopUtil();
                    // Takes the first app whose display name matches exactly. With no match, or
                    // when loopback is already on, nothing changes.
                    var game = util.Apps.FirstOrDefault(i => i.displayName == loopbackName);
                    if (game != null && game.LoopUtil == false)
                    {
                        // The flag is set on the in-memory entry before the rights check, but only
                        // SaveLoopbackState writes it, and that runs only when elevated. Otherwise
                        // a message asks the user to restart with administrator rights.
                        game.LoopUtil = true;
                        if (!ElevatedRightsManager.IsElevated())
                        {
                            MessageBox.Show("Please restart Simhub as administrator to configure required network authorizations for Forza Motorsport 7");

                        }
                        else
                        {
                            util.SaveLoopbackState();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading or saving loopback state is logged and swallowed,
                    // so construction still completes.
                    SimHub.Logging.Current.Error($"An error occured while opening loopback restrictions : {ex}");
                }
            }
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // Lap times arrive as seconds, so 83.5 becomes 1:23.5.
            return TimeSpan.FromSeconds(NewData.Raw.GetDash().CurrentLap);
        }

        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpan.FromSeconds(NewData.Raw.GetDash().BestLap);
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpan.FromSeconds(NewData.Raw.GetDash().LastLap);
        }

        protected override int GD_Position()
        {
            // Position and completed laps are taken from the dash section unchanged.
            return NewData.Raw.GetDash().RacePosition;
        }

        protected override int GD_CompletedLaps()
        {
            return NewData.Raw.GetDash().LapNumber;
        }

        protected override double GD_Throttle()
        {
            // Throttle, brake and clutch share the 0–255 to 0–100 scale, so 255 gives 100.
            return 100.0 / 255.0 * NewData.Raw.GetDash().Accel;
        }

        protected override double GD_Brake()
        {
            return 100.0 / 255.0 * NewData.Raw.GetDash().Brake;
        }

        protected override double GD_Clutch()
        {
            return 100.0 / 255.0 * NewData.Raw.GetDash().Clutch;
        }

        protected override double GD_TyreTemperatureFrontLeft()
        {
            // Converts Fahrenheit to Celsius: 212 gives 100 and 32 gives 0.
            return (NewData.Raw.GetDash().TireTempFrontLeft - 32) * 5 / 9;
        }
        protected override double GD_TyreTemperatureFrontRight()
        {
            return (NewData.Raw.GetDash().TireTempFrontRight - 32) * 5 / 9;
        }
        protected override double GD_TyreTemperatureRearLeft()
        {
            return (NewData.Raw.GetDash().TireTempRearLeft - 32) * 5 / 9;
        }
        protected override double GD_TyreTemperatureRearRight()
        {
            return (NewData.Raw.GetDash().TireTempRearRight - 32) * 5 / 9;
        }

        protected override double[] GD_CarCoordinates()
        {
            // Position comes from the dash section, with Z negated and X and Y unchanged.
            return new double[] { NewData.Raw.GetDash().PositionX, NewData.Raw.GetDash().PositionY, -NewData.Raw.GetDash().PositionZ };
        }

        protected override double GD_EngineTorque()
        {
            return NewData.Raw.GetDash().Torque;
        }

        protected override String GD_Gear()
        {
            // 0 is shown as R and 11 as N. Any other value is shown as its number, so 4 gives "4".
            var gear = NewData.Raw.GetDash().Gear;
            switch (gear)
            {
                case 0: return "R";
                case 11: return "N";
                default:
                    return gear.ToString();
            }
        }

        public override void Exit()
        {
            // The null-conditional call means Exit does nothing when no reader exists.
            datareader?.Dispose();
        }

        protected override double GD_MaxRpm()
        {
            // The RPM values come from the common section, while most race values use GetDash.
            return NewData.Raw.GetCommon().EngineMaxRpm;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.GetCommon().CurrentEngineRpm;
        }

        public override T GetDataSample()
        {
            // Returns a new default-constructed packet of type T.
            return new T();
        }

        protected override double GD_SpeedKmh()
        {
            // Speed is multiplied by 3.6, so 50 gives 180.
            return NewData.Raw.GetDash().Speed * 3.6;
        }

        protected override double GD_Fuel()
        {
            // Scaled by 100 to match GD_MaxFuel's fixed 100, so 0.45 gives 45.
            return NewData.Raw.GetDash().Fuel * 100f;
        }

        protected override bool GD_MapAllowed()
        {
            return true;
        }

        protected override double GD_MaxFuel()
        {
            return 100.0;
        }

        public override bool IsGameInRace()
        {
            // Any positive IsRaceOn counts as racing, and nothing is reset here.
            return NewData.Raw.GetCommon().IsRaceOn > 0;
        }

        protected override T GetNewRawData()
        {
            // Hands over whatever packet the reader stored last.
            return datareader.LatestData;
        }

        protected override bool IsGameInMenus()
        {
            // There is no menu or pause detection, so both report false.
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

        /// <summary>
        /// Nothing needs preparing before parsing.
        /// </summary>
        protected override void PreParseData()
        {
        }

        /// <summary>
        /// Both ERS values are fixed at 0 and flagged NotAvailable.
        /// </summary>
        [NotAvailable]
        protected override double GD_ERSMax()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_ERSStored()
        {
            return 0;
        }
    }
}
