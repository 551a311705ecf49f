using GameReaderCommon;
using SimHub.Plugins.Devices.Registry.Impl.TurtleBeach.Packets;
using System;

namespace SimHub.Plugins.Devices.Registry.Impl.TurtleBeach
{
    internal static class PacketFactories
    {
        /// <summary>
        /// Builds a race info packet from the current frame; byte fields wrap when values exceed
        /// 255.
        /// </summary>
        internal static RaceInfoPacket GetRaceInfoPacket(GameData data)
        {
            var packet = RaceInfoPacket.CreatePacket();

            packet.Flags = 0;
            packet.NumLaps = (byte)data.NewData.TotalLaps;
            packet.CurrentLap = (byte)data.NewData.CurrentLap;
            packet.CompletedLaps = (byte)data.NewData.CompletedLaps;
            packet.RacePosition = (byte)data.NewData.Position;
            // The track fraction is scaled to a percent: 0.5 gives 50.
            packet.DrivingLine = (sbyte)(data.NewData.TrackPositionPercent * 100);
            packet.LapTime = (float)data.NewData.CurrentLapTime.TotalSeconds;
            packet.LastLapTime = (float)data.NewData.LastLapTime.TotalSeconds;
            packet.BestLapTime = (float)data.NewData.BestLapTime.TotalSeconds;
            packet.VelocityX = (float)data.NewData.FeedbackData.LocalVelocity.Lateral;
            packet.VelocityY = (float)data.NewData.FeedbackData.LocalVelocity.Upward;
            packet.VelocityZ = (float)data.NewData.FeedbackData.LocalVelocity.Forward;
            packet.AccelerationX = (float)data.NewData.AccelerationSway.GetValueOrDefault();
            packet.AccelerationY = (float)data.NewData.AccelerationHeave.GetValueOrDefault();
            packet.AccelerationZ = (float)data.NewData.AccelerationSurge.GetValueOrDefault();
            // The two shift-light levels are averaged and scaled to a percent: 0.4 and 0.6 give
            // 50.
            packet.ShiftIndicator = (byte)((data.NewData.CarSettings_RPMShiftLight1 + data.NewData.CarSettings_RPMShiftLight2) / 2 * 100d);
            packet.BrakeBias = (float)data.NewData.BrakeBias;
            packet.RaceFlag = Converters.GetFlag(data);

            return packet;
        }

        internal static CarInfoPacketContinued GetCarInfoPacketContinued(GameData data)
        {
            var packet = CarInfoPacketContinued.CreateCarInfo();

            packet.Flags = 0;
            packet.BrakeTemperatureFrontLeft = (float)data.NewData.BrakeTemperatureFrontLeft;
            packet.BrakeTemperatureFrontRight = (float)data.NewData.BrakeTemperatureFrontRight;
            packet.BrakeTemperatureRearLeft = (float)data.NewData.BrakeTemperatureRearLeft;
            packet.BrakeTemperatureRearRight = (float)data.NewData.BrakeTemperatureRearRight;

            // Suspension fields keep their CreateCarInfo values when no suspension data is
            // present, and four entries are expected: FL, FR, RL, RR.
            if (data.NewData?.FeedbackData?.SuspensionPosition != null)
            {
                packet.SuspensionPositionFrontLeft = (float)data.NewData.FeedbackData.SuspensionPosition[0];
                packet.SuspensionPositionFrontRight = (float)data.NewData.FeedbackData.SuspensionPosition[1];
                packet.SuspensionPositionRearLeft = (float)data.NewData.FeedbackData.SuspensionPosition[2];
                packet.SuspensionPositionRearRight = (float)data.NewData.FeedbackData.SuspensionPosition[3];
            }

            // The position fields are filled from the local velocity components, not from a
            // position.
            packet.CarPositionX = (float)data.NewData.FeedbackData.LocalVelocity.Lateral;
            packet.CarPositionY = (float)data.NewData.FeedbackData.LocalVelocity.Upward;
            packet.CarPositionZ = (float)data.NewData.FeedbackData.LocalVelocity.Forward;

            // Delta is set only when the tracker property is a double; otherwise it keeps its
            // default.
            var delta = PluginManager.Instance.GetPropertyValue("PersistantTrackerPlugin.SessionBestLiveDeltaSeconds");
            if (delta is double v)
            {
                packet.Delta = (float)v;
            }

            return packet;
        }

        internal static CarInfoPacket GetCarInfoPacket(GameData data, IGameManager gameManager)
        {
            var packet = CarInfoPacket.CreateCarInfo();

            packet.IsRaceOn = 1;
            // RPM values are cast to ushort, so values above 65535 wrap.
            packet.MaxEngineRPM = (ushort)data.NewData.MaxRpm;
            packet.IdleEngineRPM = 100;
            packet.EngineRPM = (ushort)data.NewData.Rpms;
            // Converts km/h to m/s: 180 km/h gives 50.
            packet.Speed = (float)data.NewData.SpeedKmh / 3.6f;
            packet.Gear = Converters.GearToByte(data.NewData.Gear);
            packet.FuelPct = (byte)data.NewData.FuelPercent;
            packet.BatteryPct = 0;
            packet.TyreTemperatureFrontLeft = (float)data.NewData.TyreTemperatureFrontLeft;
            packet.TyreTemperatureFrontRight = (float)data.NewData.TyreTemperatureFrontRight;
            packet.TyreTemperatureRearLeft = (float)data.NewData.TyreTemperatureRearLeft;
            packet.TyreTemperatureRearRight = (float)data.NewData.TyreTemperatureRearRight;
            packet.TyrePressureFrontLeft = (float)data.NewData.TyrePressureFrontLeft;
            packet.TyrePressureFrontRight = (float)data.NewData.TyrePressureFrontRight;
            packet.TyrePressureRearLeft = (float)data.NewData.TyrePressureRearLeft;
            packet.TyrePressureRearRight = (float)data.NewData.TyrePressureRearRight;
            // Colour thresholds are fixed in Celsius (tyres 80/100, brakes 120/200) and converted
            // to the user's unit before the byte cast.
            packet.TyreTempBlueGreen = (byte)gameManager.ConvertDegreesCToUserUnit(80);
            packet.TyreTempGreenRed = (byte)gameManager.ConvertDegreesCToUserUnit(100);
            packet.BrakeTempBlueGreen = (byte)gameManager.ConvertDegreesCToUserUnit(120);
            packet.BrakeTempGreenRed = (byte)gameManager.ConvertDegreesCToUserUnit(200);

            return packet;
        }

    }
}
