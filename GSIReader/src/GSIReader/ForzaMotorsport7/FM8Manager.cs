/*
 * Turns each FM8Packet received over UDP into the values the game manager base asks for, mostly by
 * reading one raw field from NewData.Raw and scaling, negating or converting it. A ForzaReader
 * built by GetNewReader supplies the packets: GetNewRawData hands its LatestData to the base, and
 * IsGameRunning follows its IsRunning flag. Track and car names come from two lookup tables keyed
 * by ordinal. GD_FeedbackData is the one method that combines two frames, deriving suspension
 * speed from the new and old raw packets and their timestamps. Leaving a race, or a drop in race
 * time, calls ResetFakeNames.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GSIReader.ForzaMotorsport7
{
    /// <summary>
    /// The GD_ overrides read the current packet through NewData.Raw or data.GameNewData.Raw and
    /// keep no state of their own; only the two lookup delegates are stored.
    /// </summary>
    public class FM8Manager : SimpleGameManagerBase<FM8Packet, ForzaReader<FM8Packet>>, IUDPGame, IGameManager, ICarManager, IUDPForward
    {

        /// <summary>
        /// Created once in the constructor; GD_TrackName invokes it on every call, so each read
        /// goes through whatever table it returns at that moment.
        /// </summary>
        private Func<LookupTable> _trackNameLookup;
        public Func<LookupTable> TrackNameLookup => _trackNameLookup;

        /// <summary>
        /// Same pattern as the track lookup, used by GD_CarModel for car names.
        /// </summary>
        private Func<LookupTable> _carNameLookup;
        public Func<LookupTable> CarNameLookup => _carNameLookup;

        public FM8Manager()
        {
            // Built once per manager from the "TrackNames" and "CarNames" tables, with false
            // passed as the third argument for both.
            _trackNameLookup = LookupTable.For(this, "TrackNames", false);
            _carNameLookup = LookupTable.For(this, "CarNames", false);
        }

        public override bool IsGameInRace()
        {
            // IsRaceOn is a numeric flag, and any positive value counts as racing.
            var result = NewData.Raw.IsRaceOn > 0;
            if (!result)
            {
                // Runs on every poll while not racing, not only on the switch out of a race.
                ResetFakeNames();
            }
            return result;
        }

        protected override double GD_Turbo()
        {
            // Boost is multiplied by a fixed factor, so a raw 10 gives 0.689476.
            return NewData.Raw.Boost * 0.0689476;
        }

        protected override int GD_MaxGears()
        {
            // Zero is returned whatever the car.
            return 0;
        }

        protected override double GD_Handbrake()
        {
            // Maps the 0–255 byte onto 0–100: 255 gives 100 and 128 gives about 50.2. Throttle,
            // brake and clutch use the same scale.
            return 100.0 / 255.0 * NewData.Raw.HandBrake;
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

        public IDisposable GetNewReader(int port)
        {
            // Each call builds a new reader on the given port with 331 as the packet length, and
            // the caller owns and disposes it.
            return new ForzaReader<FM8Packet>(port, 331);
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            
            // Declares which feedback channels GD_FeedbackData fills. The contextual flag is
            // ignored, so the same set is returned every time.
            return new GameReaderCommon.Feedback.FeedbackCapabilities()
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
            var x = data.GameNewData.Raw.VelocityX;
            var y = data.GameNewData.Raw.VelocityY;
            var z = data.GameNewData.Raw.VelocityZ;
            // The ToSpeed result of the three velocity components is multiplied by 3.6 to turn m/s
            // into km/h, so 20 gives 72.
            return FeedbackData.ToSpeed(x, y, z) * 3.6;
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // Suspension speed needs a previous frame, so nothing is computed unless the game is
            // running and an old packet exists. Otherwise only DefaultMaxSpeed is set on the
            // returned object.
            bool dataAvailable = data.GameRunning && data.GameOldData != null;

            FeedbackData output = new FeedbackData()
            {
                DefaultMaxSpeed = 150.0, // SAFE DEFAULT MAX SPEED IF NONE IS GIVEN
            };

            if (dataAvailable)
            {

                // SUSPENSION
                var delta = ((float)(data.GameNewData.Raw.TimestampMS - data.GameOldData.Raw.TimestampMS)) / 1000;
                // SHOULD NOT BE 0
                if (delta <= 0)
                {
                    // A repeated or earlier timestamp would divide by zero or flip the sign, so
                    // the previous frame's arrays are assigned instead.
                    output.SuspensionVelocity = base.OldData.FeedbackData.SuspensionVelocity;
                    output.SuspensionVelocityMs = base.OldData.FeedbackData.SuspensionVelocityMs;
                }
                else
                {
                    // ALTERNATIVE METHOD : USE PHYSICS VALS TO OBTAIN MS UNITS OF SUSPENSION SPEED
                    output.SuspensionVelocity[FeedbackData.FRONT_LEFT_WHEEL] = (
                                data.GameNewData.Raw.NormalizedSuspensionTravelFrontLeft - data.GameOldData.Raw.NormalizedSuspensionTravelFrontLeft) / delta;
                    // Gives normalized travel change per second of game time. For timestamps 1000
                    // and 1016 ms, delta is 0.016 s, and travel going from 0.50 to 0.52 gives
                    // 1.25.
                    output.SuspensionVelocity[FeedbackData.FRONT_RIGHT_WHEEL] = (
                                data.GameNewData.Raw.NormalizedSuspensionTravelFrontRight - data.GameOldData.Raw.NormalizedSuspensionTravelFrontRight) / delta;
                    output.SuspensionVelocity[FeedbackData.REAR_LEFT_WHEEL] = (
                                data.GameNewData.Raw.NormalizedSuspensionTravelRearLeft - data.GameOldData.Raw.NormalizedSuspensionTravelRearLeft) / delta;
                    output.SuspensionVelocity[FeedbackData.REAR_RIGHT_WHEEL] = (
                                data.GameNewData.Raw.NormalizedSuspensionTravelRearRight - data.GameOldData.Raw.NormalizedSuspensionTravelRearRight) / delta;

                    // Scales the same normalized change by this frame's SuspensionTravelMeters.
                    // With 0.1 and the figures above: 0.1 × 0.02 / 0.016 = 0.125.
                    output.SuspensionVelocityMs[FeedbackData.FRONT_LEFT_WHEEL] = data.GameNewData.Raw.SuspensionTravelMetersFrontLeft *
                                (data.GameNewData.Raw.NormalizedSuspensionTravelFrontLeft - data.GameOldData.Raw.NormalizedSuspensionTravelFrontLeft) / delta;
                    output.SuspensionVelocityMs[FeedbackData.FRONT_RIGHT_WHEEL] = data.GameNewData.Raw.SuspensionTravelMetersFrontRight *
                                (data.GameNewData.Raw.NormalizedSuspensionTravelFrontRight - data.GameOldData.Raw.NormalizedSuspensionTravelFrontRight) / delta;
                    output.SuspensionVelocityMs[FeedbackData.REAR_LEFT_WHEEL] = data.GameNewData.Raw.SuspensionTravelMetersRearLeft *
                                (data.GameNewData.Raw.NormalizedSuspensionTravelRearLeft - data.GameOldData.Raw.NormalizedSuspensionTravelRearLeft) / delta;
                    output.SuspensionVelocityMs[FeedbackData.REAR_RIGHT_WHEEL] = data.GameNewData.Raw.SuspensionTravelMetersRearRight *
                                (data.GameNewData.Raw.NormalizedSuspensionTravelRearRight - data.GameOldData.Raw.NormalizedSuspensionTravelRearRight) / delta;
                }

                // Combined slip is copied unchanged for each wheel.
                output.WheelSlip[FeedbackData.FRONT_LEFT_WHEEL] = data.GameNewData.Raw.TireCombinedSlipFrontLeft;
                output.WheelSlip[FeedbackData.FRONT_RIGHT_WHEEL] = data.GameNewData.Raw.TireCombinedSlipFrontRight;
                output.WheelSlip[FeedbackData.REAR_LEFT_WHEEL] = data.GameNewData.Raw.TireCombinedSlipRearLeft;
                output.WheelSlip[FeedbackData.REAR_RIGHT_WHEEL] = data.GameNewData.Raw.TireCombinedSlipRearRight;

                // Rumble takes the larger of the rumble-strip value and puddle depth, so standing
                // water also produces rumble.
                output.WheelRumble[FeedbackData.FRONT_LEFT_WHEEL] = Math.Max(data.GameNewData.Raw.WheelOnRumbleStripFrontLeft, data.GameNewData.Raw.WheelInPuddleDepthFrontLeft);
                output.WheelRumble[FeedbackData.FRONT_RIGHT_WHEEL] = Math.Max(data.GameNewData.Raw.WheelOnRumbleStripFrontRight, data.GameNewData.Raw.WheelInPuddleDepthFrontRight);
                output.WheelRumble[FeedbackData.REAR_LEFT_WHEEL] = Math.Max(data.GameNewData.Raw.WheelOnRumbleStripRearLeft, data.GameNewData.Raw.WheelInPuddleDepthRearLeft);
                output.WheelRumble[FeedbackData.REAR_RIGHT_WHEEL] = Math.Max(data.GameNewData.Raw.WheelOnRumbleStripRearRight, data.GameNewData.Raw.WheelInPuddleDepthRearRight);

                // Kerb contact counts only rumble strips, with any positive value meaning on a
                // kerb.
                output.WheelsOnKerbs[FeedbackData.FRONT_LEFT_WHEEL] = data.GameNewData.Raw.WheelOnRumbleStripFrontLeft > 0;
                output.WheelsOnKerbs[FeedbackData.FRONT_RIGHT_WHEEL] = data.GameNewData.Raw.WheelOnRumbleStripFrontRight > 0;
                output.WheelsOnKerbs[FeedbackData.REAR_LEFT_WHEEL] = data.GameNewData.Raw.WheelOnRumbleStripRearLeft > 0;
                output.WheelsOnKerbs[FeedbackData.REAR_RIGHT_WHEEL] = data.GameNewData.Raw.WheelOnRumbleStripRearRight > 0;

                // Wheel rotation in radians per second is divided by 2π to give revolutions per
                // second, so 62.83 gives about 10.
                output.WheelRPS[FeedbackData.FRONT_LEFT_WHEEL] = data.GameNewData.Raw.WheelRotationSpeedFrontLeft / (2.0f * Math.PI);
                output.WheelRPS[FeedbackData.FRONT_RIGHT_WHEEL] = data.GameNewData.Raw.WheelRotationSpeedFrontRight / (2.0f * Math.PI);
                output.WheelRPS[FeedbackData.REAR_LEFT_WHEEL] = data.GameNewData.Raw.WheelRotationSpeedRearLeft / (2.0f * Math.PI);
                output.WheelRPS[FeedbackData.REAR_RIGHT_WHEEL] = data.GameNewData.Raw.WheelRotationSpeedRearRight / (2.0f * Math.PI);

                // The packet's velocity components are passed in Z, X, Y order.
                output.LocalVelocity = new LocalVelocity(data.GameNewData.Raw.VelocityZ, data.GameNewData.Raw.VelocityX, data.GameNewData.Raw.VelocityY);
            }

            return output;

        }

        protected override string GD_CarId()
        {
            // The id is the ordinal with a prefix, so ordinal 2345 gives "Car_2345".
            return $"Car_{NewData.Raw.CarOrdinal}";
        }

        protected override string GD_CarModel()
        {
            // The key is the ordinal as a decimal string, such as "2345". What comes back for an
            // unknown ordinal depends on the table's GetValueOrDefault.
            return CarNameLookup().GetValueOrDefault(NewData.Raw.CarOrdinal.ToString());
        }

        protected override double GD_OrientationPitch()
        {
            // Converts radians to degrees with the sign flipped, so 0.1 rad gives about −5.73°.
            // Roll is flipped the same way, but yaw is not.
            return -GeometryUtilities.RadianToDegree(NewData.Raw.Pitch);
        }

        protected override double GD_OrientationRoll()
        {
            return -GeometryUtilities.RadianToDegree(NewData.Raw.Roll);
        }

        protected override double GD_OrientationYaw()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.Yaw);
        }

        protected override double? GD_AccelerationSway()
        {
            // Each acceleration axis is negated before being reported: X as sway, Z as surge and Y
            // as heave.
            return -NewData.Raw.AccelerationX;
        }

        protected override double? GD_AccelerationSurge()
        {
            return -NewData.Raw.AccelerationZ;
        }

        protected override double? GD_AccelerationHeave()
        {
            return -NewData.Raw.AccelerationY;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // Lap times arrive as seconds, so 83.5 becomes 1:23.5.
            return TimeSpan.FromSeconds(NewData.Raw.CurrentLap);
        }

        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpan.FromSeconds(NewData.Raw.BestLap);
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpan.FromSeconds(NewData.Raw.LastLap);
        }

        protected override int GD_Position()
        {
            return NewData.Raw.RacePosition;
        }

        protected override int GD_CompletedLaps()
        {
            // LapNumber is reported directly as the completed-lap count.
            return NewData.Raw.LapNumber;
        }

        protected override double GD_Throttle()
        {
            return 100.0 / 255.0 * NewData.Raw.Accel;
        }

        protected override double GD_Brake()
        {
            return 100.0 / 255.0 * NewData.Raw.Brake;
        }

        protected override double GD_Clutch()
        {
            return 100.0 / 255.0 * NewData.Raw.Clutch;
        }

        protected override double GD_TyreTemperatureFrontLeft()
        {
            // Converts Fahrenheit to Celsius: 212 gives 100 and 32 gives 0.
            return (NewData.Raw.TireTempFrontLeft - 32) * 5 / 9;
        }
        protected override double GD_TyreTemperatureFrontRight()
        {
            return (NewData.Raw.TireTempFrontRight - 32) * 5 / 9;
        }
        protected override double GD_TyreTemperatureRearLeft()
        {
            return (NewData.Raw.TireTempRearLeft - 32) * 5 / 9;
        }
        protected override double GD_TyreTemperatureRearRight()
        {
            return (NewData.Raw.TireTempRearRight - 32) * 5 / 9;
        }

        protected override double[] GD_CarCoordinates()
        {
            // X and Y pass through unchanged, while Z is negated.
            return new double[] { NewData.Raw.PositionX, NewData.Raw.PositionY, -NewData.Raw.PositionZ };
        }

        protected override double GD_EngineTorque()
        {
            return NewData.Raw.Torque;
        }

        protected override String GD_Gear()
        {
            var gear = NewData.Raw.Gear;
            switch (gear)
            {
                // 0 is shown as R and 11 as N. Any other value is shown as its number, so 3 gives
                // "3".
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
            return NewData.Raw.EngineMaxRpm;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.CurrentEngineRpm;
        }

        public override FM8Packet GetDataSample()
        {
            // Returns a new default-constructed packet.
            return new FM8Packet();
        }

        protected override double GD_SpeedKmh()
        {
            // Speed is multiplied by 3.6, so 50 gives 180.
            return NewData.Raw.Speed * 3.6;
        }

        protected override double GD_Fuel()
        {
            // Fuel is scaled by 100 so that, with GD_MaxFuel fixed at 100, a raw 0.45 reads as 45
            // of 100.
            return NewData.Raw.Fuel * 100f;
        }

        protected override bool GD_MapAllowed()
        {
            return true;
        }

        protected override double GD_MaxFuel()
        {
            return 100.0;
        }

        protected override FM8Packet GetNewRawData()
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

        protected override string GD_TrackName()
        {
            // Looks up the name by TrackOrdinal as a string key, the same string GD_TrackId
            // returns.
            return TrackNameLookup().GetValueOrDefault(NewData.Raw.TrackOrdinal.ToString());
        }

        protected override string GD_TrackId()
        {
            return NewData.Raw.TrackOrdinal.ToString();
        }

        protected override double GD_TyreWearFrontLeft()
        {
            // Wear is inverted into a remaining percentage: 0.25 gives 75 and 0 gives 100.
            return 100 * (1 - NewData.Raw.TireWearFrontLeft);
        }

        protected override double GD_TyreWearFrontRight()
        {
            return 100 * (1 - NewData.Raw.TireWearFrontRight);
        }

        protected override double GD_TyreWearRearLeft()
        {
            return 100 * (1 - NewData.Raw.TireWearRearLeft);
        }

        protected override double GD_TyreWearRearRight()
        {
            return 100 * (1 - NewData.Raw.TireWearRearRight);
        }

        protected override bool HasSessionReset()
        {

            // A race time lower than the previous frame's marks a new session. With no old frame
            // there is nothing to compare, so the result is false.
            if (data.OldData != null && OldData.Raw.CurrentRaceTime > NewData.Raw.CurrentRaceTime)
            {
                ResetFakeNames();
                return true;
            }

            return false;

        }
    }
}
