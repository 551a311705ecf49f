using System;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SCSSdkClient;
using SCSSdkClient.Object;

namespace ETS2Reader
{
    /// <summary>
    /// Euro Truck Simulator 2 (and, through ATSManagerV2, American Truck Simulator) over the SCS
    /// SDK telemetry plugin: SCSSdkTelemetry reads the block the plugin shares, and this maps it
    /// on the game data as ETS2Manager maps the older plugin's block. The raw data is TelemetryEx,
    /// whose Telemetry member holds the SCS values.
    /// </summary>
    [GamePakInstallManager("_Addons\\GamePlugins\\EuroTruckSimulator2\\install.pak")]
    public class ETS2ManagerV2 : SimpleGameManagerBase<TelemetryEx, SCSSdkTelemetry>
    {
        public ETS2ManagerV2()
        {
            this.datareader = new SCSSdkTelemetry();
        }

        /// <summary>
        /// T reads NewData, so the GD_ methods see only the newest sample.
        /// </summary>
        private SCSTelemetry T => NewData.Raw.Telemetry;

        /// <summary>
        /// Multiplying by 360 gives degrees: 0.25 becomes 90. Roll and yaw below are also negated,
        /// which flips their sign.
        /// </summary>
        protected override double GD_OrientationPitch() => T.TruckValues.Pitch * 360.0f;

        protected override double GD_OrientationRoll() => -T.TruckValues.Roll * 360.0f;

        protected override double GD_OrientationYaw() => -T.TruckValues.Heading * 360.0f;

        protected override double? GD_AccelerationSway() => T.TruckValues.AccelerationX;

        protected override double? GD_AccelerationHeave() => T.TruckValues.AccelerationY;

        protected override double? GD_AccelerationSurge() => T.TruckValues.AccelerationZ;

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                YawPitchRoll = true,
                RPM = true,
                SuspensionVelocity = true,
                WheelsRPS = true,
                WheelsSpeed = false,
                Speed = true,
                WheelSlipUseSimpleBraking = true,
                Sway = true
            };
        }

        /// <summary>As ETS2Manager: suspension velocity and wheel rotation once a previous sample exists and the truck moves.</summary>
        protected override FeedbackData GD_FeedbackData()
        {
            // Feedback needs a previous sample and a SpeedKmh above 1. Otherwise the FeedbackData
            // is returned with its defaults.
            bool hasFeedback = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;
            var ret = new FeedbackData() { DefaultMaxSpeed = 50 };

            if (hasFeedback)
            {
                var now = data.GameNewData.Raw.Telemetry.TruckValues;
                var old = data.GameOldData.Raw.Telemetry.TruckValues;
                // A zero or negative gap, such as two samples with the same packet time, skips the
                // suspension velocity rather than dividing by it.
                double dt = (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                // At most four wheels are read. A truck with more reports only its first four; one
                // with fewer leaves the rest at their defaults.
                for (int i = 0; i < 4 && i < now.WheelCount; ++i)
                {
                    if (dt > 0)
                        ret.SuspensionVelocity[i] = (now.WheelSuspDeflection[i] - old.WheelSuspDeflection[i]) / dt;
                    ret.WheelRPS[i] = now.WheelVelocity[i];
                    // This is filled in even though the capabilities declare WheelsSpeed false.
                    ret.WheelSpeed[i] = now.WheelVelocity[i] * 10;
                }
            }

            return ret;
        }

        protected override double[] GD_CarCoordinates() => new double[] { T.TruckValues.PositionX, T.TruckValues.PositionY, T.TruckValues.PositionZ };

        /// <summary>
        /// Brand and name are joined by a space, or only the name is used when the brand is null or
        /// empty.
        /// </summary>
        protected override string GD_CarModel() => string.IsNullOrEmpty(T.TruckValues.Brand) ? T.TruckValues.Name : T.TruckValues.Brand + " " + T.TruckValues.Name;

        /// <summary>
        /// Speed is reported as positive in reverse too.
        /// </summary>
        protected override double GD_SpeedKmh() => Math.Abs(T.TruckValues.SpeedKph);

        protected override double GD_Rpms() => T.TruckValues.EngineRpm;

        protected override double GD_MaxRpm() => T.TruckValues.EngineRpmMax;

        protected override string GD_Gear()
        {
            // Every negative dashboard gear shows as "R", so several reverse gears are not told
            // apart.
            int gear = T.TruckValues.GearDashboard;
            if (gear == 0)
                return "N";
            if (gear < 0)
                return "R";
            return "" + gear;
        }

        /// <summary>
        /// An input of 0.5 gives 50.
        /// </summary>
        protected override double GD_Throttle() => T.ControlValues.GameThrottle * 100.0;

        protected override double GD_Brake() => T.ControlValues.GameBrake * 100.0;

        protected override double GD_Clutch() => T.ControlValues.GameClutch * 100.0;

        protected override double GD_Fuel() => T.TruckValues.Fuel;

        protected override double GD_MaxFuel() => T.TruckValues.FuelCapacity;

        protected override double GD_OilPressure() => T.TruckValues.OilPressure;

        protected override double GD_OilTemperature() => T.TruckValues.OilTemperature;

        protected override double GD_WaterTemperature() => T.TruckValues.WaterTemperature;

        public override int GD_TurnIndicatorLeft() => T.TruckValues.BlinkerLeftActive ? 1 : 0;

        public override int GD_TurnIndicatorRight() => T.TruckValues.BlinkerRightActive ? 1 : 0;

        public override void Exit()
        {
            datareader.Dispose();
        }

        /// <summary>
        /// Only this sample fills Legacy; live data from GetNewRawData leaves it null.
        /// </summary>
        public override TelemetryEx GetDataSample() => new TelemetryEx { Telemetry = new SCSTelemetry(), Legacy = new Ets2SdkClient.Ets2Telemetry() };

        /// <summary>Driving is always a session, as in ETS2Manager.</summary>
        public override bool IsGameInRace() => true;

        protected override TelemetryEx GetNewRawData()
        {
            var telemetry = datareader.Telemetry;
            // When the reader has no block, the raw data is null.
            return telemetry == null ? null : new TelemetryEx { Telemetry = telemetry };
        }

        protected override bool IsGamePaused() => T.Paused;

        private ulong lastgameTime = 0;
        private DateTime lastgameTimeChange;

        /// <summary>
        /// As ETS2Manager: the game counts as running for 5 s after its game time last moved, since
        /// the block keeps its last values when the game stops.
        /// </summary>
        protected override bool IsGameRunning()
        {
            // The timestamp is taken only while the SDK is active, the packet is less than 5 s old
            // and the timestamp has moved.
            var telemetry = datareader.Telemetry;
            if (telemetry != null
                && telemetry.SdkActive
                && telemetry.PacketTime.AddSeconds(5) > DateTime.Now
                && lastgameTime != telemetry.Timestamp)
            {
                lastgameTime = telemetry.Timestamp;
                lastgameTimeChange = DateTime.Now;
            }

            // Until the timestamp has moved once, lastgameTimeChange is DateTime.MinValue, so this
            // returns false.
            return lastgameTimeChange.AddSeconds(5) > DateTime.Now;
        }

        protected override bool IsGameInMenus() => false;

        protected override bool GD_MapAllowed() => false;

        protected override void PreParseData()
        {
        }
    }
}
