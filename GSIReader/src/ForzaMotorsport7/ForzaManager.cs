/*
 * Maps Forza telemetry to common game data for any packet layout that exposes a shared block and a
 * dash block. The constructor tries to enable the loopback exemption for the game's app container.
 * GetNewReader creates a Forzareader for the packet type on a given port. Each getter reads the
 * newest raw packet: it scales 0–255 inputs to percent, converts Fahrenheit tyre temperatures to
 * Celsius, m/s to km/h and radians to degrees, and maps gear codes to text. Feedback compares the
 * newest and previous packets to derive suspension velocity and also reports slip, rumble and
 * wheel rotation.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using TaltaZa;
using TaltaZa.Loopback;
using static TaltaZa.Loopback.UWPLoopUtil;
using GameReaderCommon;

namespace GSIReader.ForzaMotorsport7
{
    /// <summary>
    /// Each packet layout returns its shared block and its dash block. The manager therefore reads
    /// the same fields whatever extra fields sit between them in a given layout.
    /// </summary>
    public interface IForzaPacket
    {
        public ForzaPacket GetCommon();

        public Dash GetDash();

    }

    /// <summary>
    /// The new() constraint lets GetDataSample build an empty T. The same T is what Forzareader
    /// fills by marshalling raw bytes.
    /// </summary>
    public abstract class ForzaManager<T> : SimpleGameManagerBase<T, Forzareader<T>>, IUDPGame where T : IForzaPacket, new()
    {
        protected override int GD_MaxGears() => 0;

        /// <summary>
        /// Byte inputs are scaled to percent: 255 gives 100 and 128 gives about 50.2.
        /// </summary>
        protected override double GD_Handbrake() => 100.0 / 255 * NewData.Raw.GetDash().HandBrake;

        [NotAvailable]
        public override int GD_TurnIndicatorLeft() => 0;

        [NotAvailable]
        public override int GD_TurnIndicatorRight() => 0;

        /// <summary>
        /// Each call creates a new reader bound to the given port; the caller owns it and must
        /// dispose it.
        /// </summary>
        public IDisposable GetNewReader(int port)
        {
            return new Forzareader<T>(port);
        }

        protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new Feedback.FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                GearGrinding = false,
                RPM = true,
                WheelsRumble = true,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = true,
                WheelsRPS = true,
                WheelsSpeed = false,
                YawPitchRoll = true,
                Sway = true
            };
        }

        protected override Feedback.FeedbackData GD_FeedbackData()
        {
            // A previous packet is required because suspension velocity is a difference between
            // two packets. Speeds of 1 km/h or less leave every feedback array at its default.
            bool test = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;
            Feedback.FeedbackData results = new Feedback.FeedbackData()
            {
                DefaultMaxSpeed = 150
            };

            if (test)
            {
                ForzaPacket current = data.GameNewData.Raw.GetCommon();
                ForzaPacket previous = data.GameOldData.Raw.GetCommon();
                // Time between the two packets. If both carry the same PacketTime, the divisions
                // below give infinity or NaN rather than throwing.
                double elapsed = (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;

                // Normalized travel change per second, times 1000. For example, 0.40 rising to
                // 0.45 over 0.02 s gives 0.05 / 0.02 * 1000 = 2500.
                results.SuspensionVelocity[0] = (current.NormalizedSuspensionTravelFrontLeft - previous.NormalizedSuspensionTravelFrontLeft) / elapsed * 1000;
                results.SuspensionVelocity[1] = (current.NormalizedSuspensionTravelFrontRight - previous.NormalizedSuspensionTravelFrontRight) / elapsed * 1000;
                results.SuspensionVelocity[2] = (current.NormalizedSuspensionTravelRearLeft - previous.NormalizedSuspensionTravelRearLeft) / elapsed * 1000;
                results.SuspensionVelocity[3] = (current.NormalizedSuspensionTravelRearRight - previous.NormalizedSuspensionTravelRearRight) / elapsed * 1000;

                // Combined slip is passed through unscaled, so grip is lost when the absolute
                // value is above 1.
                results.WheelSlip[0] = current.TireCombinedSlipFrontLeft;
                results.WheelSlip[1] = current.TireCombinedSlipFrontRight;
                results.WheelSlip[2] = current.TireCombinedSlipRearLeft;
                results.WheelSlip[3] = current.TireCombinedSlipRearRight;

                // The rumble-strip flag (0 or 1) is combined with puddle depth (0–1) by taking the
                // larger one. A wheel on a strip gives 1; off the strip in a 0.3-deep puddle it
                // gives 0.3.
                results.WheelRumble[0] = Math.Max((float)current.WheelOnRumbleStripFrontLeft, current.WheelInPuddleDepthFrontLeft);
                results.WheelRumble[1] = Math.Max((float)current.WheelOnRumbleStripFrontRight, current.WheelInPuddleDepthFrontRight);
                results.WheelRumble[2] = Math.Max((float)current.WheelOnRumbleStripRearLeft, current.WheelInPuddleDepthRearLeft);
                results.WheelRumble[3] = Math.Max((float)current.WheelOnRumbleStripRearRight, current.WheelInPuddleDepthRearRight);

                // Evaluated as speed / (2 * pi), so 10 rad/s gives about 1.59.
                results.WheelRPS[0] = current.WheelRotationSpeedFrontLeft / (2f * Math.PI);
                results.WheelRPS[1] = current.WheelRotationSpeedFrontRight / (2f * Math.PI);
                results.WheelRPS[2] = current.WheelRotationSpeedRearLeft / (2f * Math.PI);
                results.WheelRPS[3] = current.WheelRotationSpeedRearRight / (2f * Math.PI);
            }

            return results;
        }

        /// <summary>
        /// Only the numeric ordinal is known, so the model name is built from it; ordinal 123
        /// becomes "Car_123".
        /// </summary>
        protected override string GD_CarModel() => $"Car_{NewData.Raw.GetCommon().CarOrdinal}";

        /// <summary>
        /// Pitch and roll are negated after conversion to degrees; yaw keeps its sign.
        /// </summary>
        protected override double GD_OrientationPitch() => -GeometryUtilities.RadianToDegree(NewData.Raw.GetCommon().Pitch);
        protected override double GD_OrientationRoll() => -GeometryUtilities.RadianToDegree(NewData.Raw.GetCommon().Roll);
        protected override double GD_OrientationYaw() => GeometryUtilities.RadianToDegree(NewData.Raw.GetCommon().Yaw);

        /// <summary>
        /// Local axes X, Z and Y become sway, surge and heave, and each is negated.
        /// </summary>
        protected override double? GD_AccelerationSway() => -NewData.Raw.GetCommon().AccelerationX;
        protected override double? GD_AccelerationSurge() => -NewData.Raw.GetCommon().AccelerationZ;
        protected override double? GD_AccelerationHeave() => -NewData.Raw.GetCommon().AccelerationY;

        /// <summary>
        /// Looks up the app container whose display name equals loopbackName. Only when it exists
        /// and is not yet exempt is the flag set. Without elevation a message box is shown and
        /// nothing is saved; with elevation the loopback state is saved. Any exception is logged,
        /// and construction continues.
        /// </summary>
        public ForzaManager(string loopbackName, string gameName) : base()
        {
            try
            {
                UWPLoopUtil loopUtil = new UWPLoopUtil();
                AppContainer app = loopUtil.Apps.FirstOrDefault(i => i.displayName == loopbackName);

                if (app != null && !app.LoopUtil)
                {
                    app.LoopUtil = true;
                    if (!ElevatedRightsManager.IsElevated())
                    {
                        MessageBox.Show("Please restart Simhub as administrator to configure required network authorizations for Forza Motorsport 7");
                    }
                    else
                    {
                        loopUtil.SaveLoopbackState();
                    }
                }
            }
            catch (Exception e)
            {
                SimHub.Logging.Current.Error("An error occured while opening loopback restrictions : " + e.ToString());
            }
        }

        /// <summary>
        /// Lap fields are seconds, so 83.5 becomes 1:23.500.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime() => TimeSpan.FromSeconds(NewData.Raw.GetDash().CurrentLap);
        protected override TimeSpan GD_BestLapTime() => TimeSpan.FromSeconds(NewData.Raw.GetDash().BestLap);
        protected override TimeSpan GD_LastLapTime() => TimeSpan.FromSeconds(NewData.Raw.GetDash().LastLap);

        protected override int GD_Position() => NewData.Raw.GetDash().RacePosition;
        protected override int GD_CompletedLaps() => NewData.Raw.GetDash().LapNumber;

        protected override double GD_Throttle() => 100.0 / 255 * NewData.Raw.GetDash().Accel;
        protected override double GD_Brake() => 100.0 / 255 * NewData.Raw.GetDash().Brake;
        protected override double GD_Clutch() => 100.0 / 255 * NewData.Raw.GetDash().Clutch;

        /// <summary>
        /// Fahrenheit to Celsius: 212 gives (212 - 32) * 5 / 9 = 100.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeft() => (NewData.Raw.GetDash().TireTempFrontLeft - 32.0) * 5.0 / 9.0;
        protected override double GD_TyreTemperatureFrontRight() => (NewData.Raw.GetDash().TireTempFrontRight - 32.0) * 5.0 / 9.0;
        protected override double GD_TyreTemperatureRearLeft() => (NewData.Raw.GetDash().TireTempRearLeft - 32.0) * 5.0 / 9.0;
        protected override double GD_TyreTemperatureRearRight() => (NewData.Raw.GetDash().TireTempRearRight - 32.0) * 5.0 / 9.0;

        protected override double[] GD_CarCoordinates()
        {
            Dash dash = NewData.Raw.GetDash();
            // Z is negated while X and Y pass through unchanged.
            return new double[] { dash.PositionX, dash.PositionY, -dash.PositionZ };
        }

        protected override double GD_EngineTorque() => NewData.Raw.GetDash().Torque;

        protected override string GD_Gear()
        {
            byte gear = NewData.Raw.GetDash().Gear;
            // Code 0 is reverse and 11 is neutral; any other value is shown as its number, so 3
            // gives "3".
            return gear switch
            {
                0 => "R",
                11 => "N",
                _ => $"{gear}"
            };
        }

        public override void Exit()
        {
            datareader.Dispose();
        }

        protected override double GD_MaxRpm() => NewData.Raw.GetCommon().EngineMaxRpm;

        protected override double GD_Rpms() => NewData.Raw.GetCommon().CurrentEngineRpm;

        public override T GetDataSample()
        {
            return new T();
        }

        /// <summary>
        /// Speed is in metres per second, and 3.6 converts it to km/h: 20 m/s gives 72 km/h.
        /// </summary>
        protected override double GD_SpeedKmh() => NewData.Raw.GetDash().Speed * 3.6;

        /// <summary>
        /// Fuel ranges from 0 to 1 and is scaled to match GD_MaxFuel of 100, so 0.25 reads as 25 of
        /// 100.
        /// </summary>
        protected override double GD_Fuel() => NewData.Raw.GetDash().Fuel * 100f;

        protected override bool GD_MapAllowed() => true;

        protected override double GD_MaxFuel() => 100;

        /// <summary>
        /// Race state comes only from IsRaceOn; menus and pause are never reported.
        /// </summary>
        public override bool IsGameInRace()
        {
            return NewData.Raw.GetCommon().IsRaceOn > 0;
        }

        protected override T GetNewRawData()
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

        [NotAvailable]
        protected override double GD_ERSMax() => 0;

        [NotAvailable]
        protected override double GD_ERSStored() => 0;
    }
}
