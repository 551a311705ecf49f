/*
 * Maps JSON telemetry packets, received over UDP from NASCAR Heat-family games, into game data.
 * NascarHeatReader listens on port 11080 by default, and GetNewRawData returns its LatestData.
 * IsGameRunning only reflects whether the reader runs. GD_FeedbackData compares the current and
 * previous packets to derive suspension velocity, and reads slip and rotation from the four wheels
 * of LCarPacket. NascarHeat5Manager reuses all of this unchanged, and GetNewReader builds readers
 * on other ports.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;

namespace GSIReader.NascarHeat {
    [GameInstallManager(typeof(NascarHeatInstallManager))]
    public class NascarHeat4Manager : SimpleGameManagerBase<Telemetry, NascarHeatReader>, IUDPGame, IGameManager, ICarManager {

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual) => new FeedbackCapabilities() {
            Brake = true,
            Gear = true,
            GearGrinding = false,
            RPM = true,
            WheelsRumble = false,
            Speed = true,
            SuspensionVelocity = true,
            WheelsSlip = true,
            WheelsRPS = true,
            WheelsSpeed = false,
            Sway = true,
            Surge = true,
            Heave = true,
            Yaw = true,
            Pitch = true,
            Roll = true,
            GroundSpeed = true,
            LocalVelocity = true
        };

        protected override double? GD_GroundSpeedKmH() {
            // The three velocity components are combined by FeedbackData.ToSpeed and scaled by
            // 3.6.
            return FeedbackData.ToSpeed(NewData.Raw.MotionValues.VelocityX, NewData.Raw.MotionValues.VelocityY, NewData.Raw.MotionValues.ValocityZ) * 3.6;
        }

        protected override FeedbackData GD_FeedbackData() {
            var validData = (data.GameRunning && data.GameOldData != null);
            FeedbackData result = new FeedbackData() {
                DefaultMaxSpeed = 150
            };

            if (validData) {
                // The components are passed in the order ValocityZ, VelocityX, VelocityY.
                result.LocalVelocity = new LocalVelocity(NewData.Raw.MotionValues.ValocityZ, NewData.Raw.MotionValues.VelocityX, NewData.Raw.MotionValues.VelocityY);

                var wheels = data.GameNewData.Raw.LCarPacket.GetWheels();
                var wheelsOld = data.GameOldData.Raw.LCarPacket.GetWheels();
                // Seconds between the two packets' timestamps. For example, a pressure going from
                // 1.2 to 1.5 over 0.02 s gives 15.
                var dt = (data.GameNewData.PacketTime - data.GameOldData.PacketTime).TotalSeconds;
                for (int i = 0; i < 4; i++) {
                    // Suspension velocity is the change in wheel_vert_pressure divided by the time
                    // between packets. Two packets with the same PacketTime give 0.
                    result.SuspensionVelocity[i] = dt != 0 ? (wheels[i].wheel_vert_pressure - wheelsOld[i].wheel_vert_pressure) / dt : 0;
                }
                for (int i = 0; i < 4; i++) {
                    result.WheelSlip[i] = wheels[i].wheel_slip;
                }
                for (int i = 0; i < 4; i++) {
                    // Dividing by 2π gives revolutions per second from wheel speed, so 62.83 gives
                    // 10.
                    result.WheelRPS[i] = wheels[i].speed / (2 * Math.PI);
                }
            }
            return result;
        }

        public NascarHeat4Manager() {
            // Port 11080 is used when the manager is constructed without a port.
            datareader = new NascarHeatReader(11080);
        }


        public override void Exit() {
            // Disposing the reader ends reception; no process needs stopping here.
            datareader?.Dispose();


        }

        protected override double GD_SpeedKmh() {
            return NewData.Raw.LCarPacket.speed * 3.6;
        }

        protected override string GD_Gear() {
            // 0 is neutral and -1 is reverse; any other gear is printed as its number.
            var gear = NewData.Raw.LCarPacket.gear;
            if (gear == 0) {
                return "N";
            }
            if (gear == -1) {
                return "R";
            }
            return gear.ToString();
        }

        protected override double GD_OilTemperature() {
            // Fahrenheit to Celsius, so 212 gives 100; GD_WaterTemperature does the same.
            return (NewData.Raw.CarComponentStatus.OilTemp - 32) * 5 / 9;
        }

        protected override double GD_Fuel() {
            return NewData.Raw.CarComponentStatus.FuelLiters;
        }

        protected override double GD_MaxFuel() {
            return NewData.Raw.FuelCapacityLiters;
        }

        protected override double? GD_EstimatedFuelRemaingLaps() {
            // Gives 0 when the per-lap estimate is not positive; otherwise 40 litres at 2.5 per
            // lap gives 16 laps.
            return NewData.Raw.CarComponentStatus.EstimatedFuelPerLapLiters > 0 ? (double)(NewData.Raw.CarComponentStatus.FuelLiters / NewData.Raw.CarComponentStatus.EstimatedFuelPerLapLiters) : 0;
        }

        protected override double GD_WaterTemperature() {
            return (NewData.Raw.CarComponentStatus.water_temp - 32) * 5 / 9;
        }

        protected override double GD_TyreWearFrontLeft() {
            // Wear is scaled by 100, so 0.25 reads as 25.
            return NewData.Raw.CarComponentStatus.TireStatus[0].Wear * 100;
        }

        protected override double GD_TyreWearFrontRight() {
            return NewData.Raw.CarComponentStatus.TireStatus[1].Wear * 100;
        }

        protected override double GD_TyreWearRearLeft() {
            // The rear wheels use tyre indices 2 and 3.
            return NewData.Raw.CarComponentStatus.TireStatus[2].Wear * 100;
        }

        protected override double GD_TyreWearRearRight() {
            return NewData.Raw.CarComponentStatus.TireStatus[3].Wear * 100;
        }

        protected override double GD_Rpms() {
            // The raw value is divided by 0.92, so 9200 reports as 10000.
            return NewData.Raw.LCarPacket.Rpm / 0.92;
        }

        protected override TimeSpan GD_CurrentLapTime() {
            // Converted by the base helper TimeSpanFromSeconds, with TimeSpan.Zero as its second
            // argument.
            return TimeSpanFromSeconds(NewData.Raw.ElapsedLapTime, TimeSpan.Zero);
        }

        protected override TimeSpan GD_BestLapTime() {
            return TimeSpanFromSeconds(NewData.Raw.FastestLap, TimeSpan.Zero);
        }

        protected override TimeSpan GD_LastLapTime() {
            return TimeSpanFromSeconds(NewData.Raw.LastLapTime, TimeSpan.Zero);
        }
        protected override string GD_TrackName() {
            return NewData.Raw.TrackFullName;
        }

        protected override double GD_MaxRpm() {
            return 10000;
        }

        protected override double GD_OrientationPitch() {
            // Pitch is negated after conversion and roll before it; yaw keeps its sign.
            return -GeometryUtilities.RadianToDegree(NewData.Raw.MotionValues.Pitch);
        }

        protected override double GD_OrientationRoll() {
            return GeometryUtilities.RadianToDegree(-NewData.Raw.MotionValues.Roll);
        }

        protected override double GD_OrientationYaw() {
            return GeometryUtilities.RadianToDegree(NewData.Raw.MotionValues.Yaw);
        }

        protected override double? GD_AccelerationSway() {
            return NewData.Raw.MotionValues.AccelerationX;
        }

        protected override double? GD_AccelerationHeave() {
            // Heave and surge are negated, while sway passes through as is.
            return -NewData.Raw.MotionValues.AccelerationY;
        }

        protected override double? GD_AccelerationSurge() {
            return -NewData.Raw.MotionValues.AccelerationZ;
        }

        public override Telemetry GetDataSample() {
            // Creates the nested objects so a sample has non-null status and packet members;
            // MotionValues comes from its field initializer.
            return new() {
                CarComponentStatus = new CarComponentStatus(),
                LCarPacket = new TelemetryCarPacket()
            };
        }

        public override bool IsGameInRace() {
            return true;
        }

        protected override Telemetry GetNewRawData() {
            return datareader.LatestData;
        }

        protected override bool IsGameInMenus() {
            return false;
        }

        protected override bool IsGamePaused() {
            // Uses the top-level IsPaused, not the one inside LCarPacket.
            return data.GameNewData.Raw.IsPaused;
        }

        protected override int GD_CompletedLaps() {
            // Not clamped, so CurrentLap 0 gives -1.
            return data.GameNewData.Raw.CurrentLap - 1;
        }

        protected override double GD_Brake() {
            // Brake and throttle pass through unscaled.
            return data.GameNewData.Raw.Brake;
        }

        protected override double GD_Throttle() {
            return data.GameNewData.Raw.Throttle;
        }

        protected override bool IsGameRunning() {
            return datareader.IsRunning;
        }
        protected override void PreParseData()
        {
            
        }

        public IDisposable GetNewReader(int port) {
            // Each call builds a fresh reader on the given port; the caller owns it and must
            // dispose it.
            return new NascarHeatReader(port);
        }
    }

    [GameInstallManager(typeof(NascarHeatInstallManager))]
    public class NascarHeat5Manager : NascarHeat4Manager {
    }
}
