/*
 * Adapts decrypted Gran Turismo 7 telemetry packets to the host's game-data and motion-feedback
 * accessors. GetNewReader builds a GTReader that listens on the given port and sends heartbeats to
 * TargetIP. GetNewRawData hands the reader's latest packet to the base class, which exposes it as
 * NewData and the previous sample as OldData. The GD_ overrides then read fields from NewData.Raw,
 * and GD_FeedbackData also uses OldData. IsGameRunning keeps its own record of the last motion and
 * RPM values to decide whether the stream is still live, and Exit disposes the reader.
 */
using GameReaderCommon;
using GameReaderCommon.UDP;
using GameReaderCommon.Feedback;
using System;
using System.Net;
using System.Numerics;

namespace GTReader
{
    public class GT7Manager : SimpleGameManagerBase<GTPacket, GTReader>, IUDPGame, ITargetIPGame
    {
        /// <summary>
        /// Read only when GetNewReader builds the reader, so a change reaches the console only
        /// after a new reader is created; null makes GTReader broadcast its heartbeats.
        /// </summary>
        public IPAddress TargetIP { get; set; }

        /// <summary>
        /// Heartbeats go to port 33739, using the GT7 key.
        /// </summary>
        public virtual IDisposable GetNewReader(int port) => datareader = new GTReader(port, 33739, GTVersion.GT7, TargetIP);

        protected override bool GD_MapAllowed()
        {
            return true;
        }

        /// <summary>
        /// Declares which feedback channels the host may use; GD_FeedbackData and the orientation
        /// and acceleration overrides supply the values for the channels set to true.
        /// </summary>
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

        protected override int GD_TCActive()
        {
            // Reports the traction control flag as 1 when set and 0 otherwise.
            return NewData.Raw.Flags.HasFlag(GTFlags.TCSActive) ? 1 : 0;
        }
        protected override double? GD_GroundSpeedKmH()
        {
            // Magnitude of world velocity, unlike GD_SpeedKmh, which uses the reported speed.
            return FeedbackData.ToSpeed(NewData.Raw.Velocity.X, NewData.Raw.Velocity.Y, NewData.Raw.Velocity.Z) * 3.6;
        }


        protected override FeedbackData GD_FeedbackData()
        {
            // Needs a previous sample, because suspension velocity is a difference between two
            // packets.
            bool isAlive = data.GameRunning && data.GameOldData != null;

            // When not alive, the result carries only DefaultMaxSpeed and leaves every per-wheel
            // value and LocalVelocity at its default.
            var myfdata = new FeedbackData
            {
                DefaultMaxSpeed = 150
            };

            if (isAlive)
            {
                // Wheel indices run front-left, front-right, rear-left, rear-right, the same order
                // the tyre temperature methods use; equal timestamps give 0 instead of dividing by
                // zero.
                for (int i = 0; i < 4; i++)
                {
                    // Height change over the time between packet timestamps. A change of 0.002
                    // over 0.0167 s gives about 0.12.
                    myfdata.SuspensionVelocity[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (NewData.Raw.Tire_SusHeight[i] - OldData.Raw.Tire_SusHeight[i]) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    // Receives the same height-over-time value as SuspensionVelocity.
                    myfdata.SuspensionVelocityMs[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (NewData.Raw.Tire_SusHeight[i] - OldData.Raw.Tire_SusHeight[i]) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    myfdata.WheelRPS[i] = NewData.Raw.Wheel_RevPerSecond[i];
                    //FFB
                    myfdata.WheelSpeed[i] = NewData.Raw.Wheel_Speed[i];
                }

                // LocalVelocity is already in the car's frame, because GTDecrypt.ToPacket rotates
                // the world velocity by the car's orientation.
                var lv = NewData.Raw.LocalVelocity;
                // Reorders and flips axes into the host's convention: -Z, X, -Y.
                myfdata.LocalVelocity = new LocalVelocity(-lv.Z, lv.X, -lv.Y);
            }

            return myfdata;
        }

        protected override double[] GD_CarCoordinates()
        {
            // Returns the world position as X, Y, Z in the game's own axes, without reordering
            // them.
            return new double[] { NewData.Raw.Position.X, NewData.Raw.Position.Y, NewData.Raw.Position.Z };
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.FuelRemaining;
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.FuelCapacity;
        }

        protected override string GD_CarModel()
        {
            // The numeric car code doubles as the model name, so GD_CarId returns the same string.
            return NewData.Raw.CarCode.ToString();
        }

        protected override double GD_OilTemperature()
        {
            return NewData.Raw.OilTemperature;
        }

        protected override string GD_CarId()
        {
            return NewData.Raw.CarCode.ToString();
        }

        protected override double GD_Throttle()
        {
            // Scales 0..255 to 0..100. 255 gives 100.
            return NewData.Raw.Throttle * 100d / 255d;
        }

        protected override double GD_Brake()
        {
            // Uses the same 0..255 scaling as throttle, so 128 gives about 50.2.
            return NewData.Raw.Brake * 100d / 255d;
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.ClutchPedal * 100d / 255d;
        }

        protected override TimeSpan GD_BestLapTime()
        {
            // Lap times arrive in milliseconds.
            return TimeSpan.FromMilliseconds(NewData.Raw.BestLapTime);
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpan.FromMilliseconds(NewData.Raw.LastLapTime);
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // An estimate built in GTDecrypt.ToPacket from counted packets, not a time reported by
            // the game; it is zero until a second packet has arrived.
            return NewData.Raw.GuessedLapTime;
        }


        public override void Exit()
        {
            // Disposing the reader stops its heartbeat thread as well as the UDP receiver.
            datareader?.Dispose();
        }


        protected override double GD_SpeedKmh()
        {
            // Converts metres per second to km/h: 10 m/s gives 36.
            return NewData.Raw.SpeedMPS * 3.6;
        }


        protected override double GD_Turbo()
        {
            // Boost as a percentage over 1.0. 1.5 gives 50.
            return (NewData.Raw.TurboBoost - 1d) * 100d;
        }

        protected override double GD_TyreTemperatureFrontLeft()
        {
            return NewData.Raw.Tire_SurfaceTemperature[0];
        }

        protected override double GD_TyreTemperatureFrontRight()
        {
            return NewData.Raw.Tire_SurfaceTemperature[1];
        }

        protected override double GD_TyreTemperatureRearLeft()
        {
            return NewData.Raw.Tire_SurfaceTemperature[2];
        }

        protected override double GD_TyreTemperatureRearRight()
        {
            return NewData.Raw.Tire_SurfaceTemperature[3];
        }

        protected override int GD_CompletedLaps()
        {
            // LapCount is the lap in progress, so lap 3 means 2 completed.
            return NewData.Raw.LapCount - 1;
        }

        protected override int GD_TotalLaps()
        {
            return NewData.Raw.LapsInRace;
        }

        protected override int GD_Position()
        {
            // Clamps to at least 1, so zero or negative values never reach the host.
            return Math.Max(1, (int)NewData.Raw.PreRaceStartPositionOrQualiPos);
        }

        protected int GD_OpponentsCount()
        {
            // Clamped to at least 1 in the same way as GD_Position.
            return Math.Max(1, (int)NewData.Raw.NumCarsAtPreRace);
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.EngineRPM;
        }

        protected override string GD_Gear()
        {
            //No idea what 12 and 13 and 15 are
            if (NewData.Raw.CurrentGear > 14)
                return "N";
            // Gear 0 means reverse, and values 1 through 14 are shown as their number, so 3 gives
            // "3".
            if (NewData.Raw.CurrentGear == 0)
                return "R";
            return NewData.Raw.CurrentGear.ToString();
        }

        protected override double GD_MaxRpm()
        {
            return 0;
        }

        public override GTPacket GetDataSample()
        {
            // Marshals a zero-filled buffer of the struct's size, so every field of the sample is
            // zero.
            return PacketUtilities.ConvertToPacket<GTPacket>(new byte[System.Runtime.InteropServices.Marshal.SizeOf(typeof(GTPacket))]);
        }

        public override bool IsGameInRace()
        {
            // A paused car on track still counts as in race, because only the loading flag is
            // checked against being on track.
            return NewData.Raw.Flags.HasFlag(GTFlags.CarOnTrack) && !NewData.Raw.Flags.HasFlag(GTFlags.LoadingOrProcessing);
        }

        protected override double GD_OrientationPitch()
        {
            return NewData.Raw.LocalRotation.Pitch;
        }

        protected override double GD_OrientationRoll()
        {
            // Roll and yaw are negated to match the host's sign convention.
            return -NewData.Raw.LocalRotation.Roll;
        }

        protected override double GD_OrientationYaw()
        {
            return -NewData.Raw.LocalRotation.Yaw;
        }

        protected override double? GD_AccelerationHeave()
        {
            // Acceleration axes: Y is heave, Z is surge, X is sway.
            return NewData.Raw.Acceleration.Y;
        }

        protected override double? GD_AccelerationSurge()
        {
            return NewData.Raw.Acceleration.Z;
        }

        protected override double? GD_AccelerationSway()
        {
            return NewData.Raw.Acceleration.X;
        }

        protected override GTPacket GetNewRawData()
        {
            // Decryption and conversion happen in GTReader.Convert, so this only takes the most
            // recent decoded packet.
            return datareader.LatestData;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            // Uses the same three-flag test that IsGameRunning applies to the reader's latest
            // packet.
            return NewData.Raw.Flags.HasFlag(GTFlags.CarOnTrack) && NewData.Raw.Flags.HasFlag(GTFlags.Paused) && !NewData.Raw.Flags.HasFlag(GTFlags.LoadingOrProcessing);
        }


        /// <summary>
        /// The last values seen by IsGameRunning; any change in them moves lastDataChange to the
        /// current time.
        /// </summary>
        private Vector3 lastLocalVel;
        private Vector3 lastAngularVel;
        private float lastEngineRPM;
        /// <summary>
        /// Starts at DateTime's default, so the game reads as stopped until the first change is
        /// seen.
        /// </summary>
        private DateTime lastDataChange;

        protected override bool IsGameRunning()
        {
            // A reader that is not running always means the game is not running, whatever its last
            // packet held.
            if (datareader.IsRunning)
            {
                // Paused on track counts as running even though the motion values stop changing.
                if (
                    //We're paused
                    datareader.LatestData.Flags.HasFlag(GTFlags.CarOnTrack) && datareader.LatestData.Flags.HasFlag(GTFlags.Paused) && !datareader.LatestData.Flags.HasFlag(GTFlags.LoadingOrProcessing))
                    return true; //Clearly running

                //Track when this data changes
                if (datareader.LatestData.LocalVelocity != lastLocalVel)
                {
                    lastLocalVel = datareader.LatestData.LocalVelocity;
                    lastDataChange = DateTime.UtcNow;
                }

                if (datareader.LatestData.AngularVelocity != lastAngularVel)
                {
                    lastAngularVel = datareader.LatestData.AngularVelocity;
                    lastDataChange = DateTime.UtcNow;
                }

                if (datareader.LatestData.EngineRPM != lastEngineRPM)
                {
                    lastEngineRPM = datareader.LatestData.EngineRPM;
                    lastDataChange = DateTime.UtcNow;
                }

                // Example: a last change 1.5 s ago gives true, and 2.5 s ago gives false, so a
                // frozen stream drops out after two seconds.
                return (DateTime.UtcNow - lastDataChange).TotalSeconds < 2;
            }

            return false;
        }

        protected override void PreParseData()
        {
        }
    }
}
