/*
 * Turns GT7 telemetry from a SimulatorInterface reader into the SimpleGameManagerBase game-data
 * model. The reader's OnReceive callback runs on tasks started in Start. It stamps each packet
 * with a locally timed lap time and with accelerations taken from velocity differences, then
 * stores it as lastPacket. The base class pulls lastPacket through GetNewRawData and calls the GD_
 * overrides, which turn raw fields into display units. The callback writes lastPacket and
 * lastDataReceived, and the polling side reads them, with no locking; Exit cancels the token that
 * Start creates.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GTTelemetry;
using PDTools.SimulatorInterface;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace GTReader
{
    public class GTManager : SimpleGameManagerBase<SimulatorPacket, SimulatorInterface>
    {
        private CancellationTokenSource ctoken;
        /// <summary>
        /// Wall-clock time of the latest packet, used both as the acceleration time base and for
        /// IsGameRunning.
        /// </summary>
        private DateTime lastDataReceived;
        private SimulatorPacket lastPacket;
        /// <summary>
        /// Moment the current lap is assumed to have begun; Datareader_OnReceive resets it and
        /// measures GuessedLapTime from it.
        /// </summary>
        private DateTime lapStart = DateTime.Now;
        private DateTime estStartLap = DateTime.Now;
        public GTManager() : base() 
        {
            // The reader is pointed at the limited-broadcast address with the GT7 game type.
            datareader = new SimulatorInterface("255.255.255.255", SimulatorInterfaceGameType.GT7);
            datareader.OnReceive += Datareader_OnReceive;
        }

        /// <summary>
        /// Resets lapStart on any change of lap count, last-lap or best-lap time, on a negative lap
        /// count, on a jump of more than 10 seconds in TimeOfDayProgression, and on the first
        /// packet. On the first packet, lastPacket?.X is null, so the inequality checks also hold.
        /// </summary>
        private void Datareader_OnReceive(SimulatorPacket packet)
        {
            if (packet.LapCount != lastPacket?.LapCount)
            {
                lapStart = DateTime.Now;
            } 
            if (packet.LastLapTime != lastPacket?.LastLapTime)
            {
                lapStart = DateTime.Now;
            } 
            if (packet.BestLapTime != lastPacket?.BestLapTime)
            {
                lapStart = DateTime.Now;
            } 
            if (packet.LapCount < 0)
            {
                lapStart = DateTime.Now;
            } 
            if (lastPacket != null && (packet.TimeOfDayProgression - lastPacket.TimeOfDayProgression).TotalSeconds > 10)
            {
                lapStart = DateTime.Now;
            }
            if (lastPacket == null)
            {
                lapStart = DateTime.Now;
            }
            // GuessedLapTime is only set for non-negative lap counts; otherwise it keeps the
            // packet's own value.
            if (packet.LapCount >= 0)
            {
                packet.GuessedLapTime = DateTime.Now - lapStart;
            }
            if (lastPacket != null)
            {
                DateTime d = DateTime.Now;
                var lv = packet.LocalVelocity;
                var lvo = lastPacket.LocalVelocity;

                var td = d - lastDataReceived;
                // The gap is converted to microseconds: a 16.7 ms gap gives 16,700.
                double tms = td.TotalMilliseconds * 1000;

                // Gaps of 0.1 s (100,000 µs) or more are skipped, so a long pause between packets
                // yields no acceleration. The tms > 0 check avoids dividing by zero.
                if (tms < 100000)
                {
                    if (tms > 0)
                    {
                        // Scaling the velocity change by 1e6 over microseconds gives a change per
                        // second: 0.5 over 16,700 µs is about 29.9.
                        packet.AccelerationX = (lv.X - lvo.X) * 1000000 / tms;
                        packet.AccelerationY = (lv.Y - lvo.Y) * 1000000 / tms;
                        packet.AccelerationZ = (lv.Z - lvo.Z) * 1000000 / tms;
                    }
                }
            }
            // Timestamps and lastPacket are updated only after the derived values, so the next
            // packet differences against this one.
            lastDataReceived = DateTime.Now;
            lastPacket = packet;
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                GearGrinding = false,
                RPM = true,
                WheelsRumble = false,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = true,
                WheelsRPS = false,
                WheelsSpeed = false,
                YawPitchRoll = true,
                SuspensionPosition = false,
                Sway = true
            };
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // Feedback is only filled while running, faster than 1 km/h, and with a previous
            // sample, because suspension velocity needs two samples.
            bool f = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;

            FeedbackData ret = new FeedbackData() {
                DefaultMaxSpeed = 150
            };

            if (f)
            {
                // Height change divided by the seconds between the two samples' PacketTime.
                ret.SuspensionVelocity[0] = (NewData.Raw.TireFL_SusHeight - OldData.Raw.TireFL_SusHeight) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                ret.SuspensionVelocity[1] = (NewData.Raw.TireFR_SusHeight - OldData.Raw.TireFR_SusHeight) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                ret.SuspensionVelocity[2] = (NewData.Raw.TireRL_SusHeight - OldData.Raw.TireRL_SusHeight) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                ret.SuspensionVelocity[3] = (NewData.Raw.TireRR_SusHeight - OldData.Raw.TireRR_SusHeight) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                // Only slip magnitude is kept; the sign is dropped.
                ret.WheelSlip[0] = Math.Abs(NewData.Raw.WheelFLSlip);
                ret.WheelSlip[1] = Math.Abs(NewData.Raw.WheelFRSlip);
                ret.WheelSlip[2] = Math.Abs(NewData.Raw.WheelRLSlip);
                ret.WheelSlip[3] = Math.Abs(NewData.Raw.WheelRRSlip);
            }

            return ret;
        }

        protected override double[] GD_CarCoordinates()
        {
            return new double[] { NewData.Raw.Position.X, NewData.Raw.Position.Y, NewData.Raw.Position.Z };
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.GasLevel;
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.GasCapacity;
        }

        /// <summary>
        /// The heartbeat and receive loops share one token, so the single Cancel in Exit stops
        /// both.
        /// </summary>
        public override void Start()
        {
            ctoken = new CancellationTokenSource();
            Task.Run(() => datareader.StartHeartBeat(ctoken.Token));
            Task.Run(() => datareader.Start(ctoken.Token));
            base.Start();
        }

        protected override string GD_CarModel() {
            return NewData.Raw.CarCode.ToString();
        }

        protected override double GD_OilTemperature()
        {
            return NewData.Raw.OilTemperature;
        }

        protected override string GD_CarId() {
            return NewData.Raw.CarCode.ToString();
        }

        protected override double GD_Throttle()
        {
            // The raw 0–255 pedal value is scaled to a percentage: 255 gives 100 and 128 gives
            // about 50.2.
            return NewData.Raw.Throttle * 100d / 255d;
        }

        protected override double GD_Brake()
        {
            return NewData.Raw.Brake * 100d / 255d;
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.ClutchPedal * 100d / 255d;
        }

        protected override TimeSpan GD_BestLapTime()
        {
            return NewData.Raw.BestLapTime;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return NewData.Raw.LastLapTime;
        }

        /// <summary>
        /// Returns the locally timed lap guess from Datareader_OnReceive, not a time reported in
        /// the packet.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime()
        {
            return NewData.Raw.GuessedLapTime;
        }

        public override void Exit()
        {
            ctoken.Cancel();
            datareader.Dispose();
        }

        protected override double GD_SpeedKmh()
        {
            // Metres per second to km/h: 10 m/s gives 36.
            return NewData.Raw.MetersPerSecond * 3.6;
        }

        protected override double GD_Turbo()
        {
            // Subtracts 1 and scales by 100, so 1.5 gives 50 and 1.0 gives 0.
            return (NewData.Raw.TurboBoost - 1) * 100;
        }

        protected override double GD_TyreTemperatureFrontLeft()
        {
            return NewData.Raw.TireFL_SurfaceTemperature;
        }

        protected override double GD_TyreTemperatureFrontRight()
        {
            return NewData.Raw.TireFR_SurfaceTemperature;
        }

        protected override double GD_TyreTemperatureRearLeft()
        {
            return NewData.Raw.TireRL_SurfaceTemperature;
        }

        protected override double GD_TyreTemperatureRearRight()
        {
            return NewData.Raw.TireRR_SurfaceTemperature;
        }

        protected override int GD_CompletedLaps()
        {
            return NewData.Raw.LapCount;
        }

        protected override int GD_TotalLaps()
        {
            return NewData.Raw.LapsInRace;
        }

        protected override double GD_Rpms() => NewData.Raw.EngineRPM;

        /// <summary>
        /// Gear codes above 14 show as "N" and 0 as "R"; any other value shows as its number.
        /// </summary>
        protected override string GD_Gear() { 
            if(NewData.Raw.CurrentGear > 14) return "N";
            return NewData.Raw.CurrentGear == 0 ? "R" : NewData.Raw.CurrentGear.ToString();
        }

        public override SimulatorPacket GetDataSample() => new SimulatorPacket();

        /// <summary>
        /// Reads lastPacket directly, so it needs at least one packet to have arrived; in race
        /// means CarOnTrack is set and Loading is clear.
        /// </summary>
        public override bool IsGameInRace() => lastPacket.Flags.HasFlag(SimulatorFlags.CarOnTrack) && !lastPacket.Flags.HasFlag(SimulatorFlags.Loading);

        protected override double GD_OrientationPitch()
        {
            return NewData.Raw.Pitch;
        }

        /// <summary>
        /// Roll and yaw are negated, unlike pitch, which is passed through unchanged.
        /// </summary>
        protected override double GD_OrientationRoll()
        {
            return -NewData.Raw.Roll;
        }

        protected override double GD_OrientationYaw()
        {
            return -NewData.Raw.Yaw;
        }

        /// <summary>
        /// Heave, surge and sway map to the Y, Z and X accelerations computed in
        /// Datareader_OnReceive.
        /// </summary>
        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.AccelerationY;
        }

        protected override double? GD_AccelerationSurge()
        {
            return NewData.Raw.AccelerationZ;
        }

        protected override double? GD_AccelerationSway()
        {
            return NewData.Raw.AccelerationX;
        }

        /// <summary>
        /// Hands the base class the packet most recently stored by the receive callback; it is null
        /// before any packet arrives.
        /// </summary>
        protected override SimulatorPacket GetNewRawData()
        {
            return  lastPacket;
        }

        protected override bool IsGameInMenus() => false;
        

        /// <summary>
        /// Paused needs CarOnTrack and Paused set with Loading clear.
        /// </summary>
        protected override bool IsGamePaused() => lastPacket.Flags.HasFlag(SimulatorFlags.CarOnTrack) && lastPacket.Flags.HasFlag(SimulatorFlags.Paused) && !lastPacket.Flags.HasFlag(SimulatorFlags.Loading);

        /// <summary>
        /// The game counts as running while a packet arrived within the last 5 seconds.
        /// </summary>
        protected override bool IsGameRunning() => (DateTime.Now - lastDataReceived).TotalSeconds < 5;

        /// <summary>
        /// Records a new estStartLap when the lap count differs between the previous and current
        /// samples; nothing happens without a previous sample.
        /// </summary>
        protected override void PreParseData()
        {
            if(OldData != null)
            {
                if(OldData == null || NewData.Raw.LapCount != OldData.Raw.LapCount)
                {
                    estStartLap = DateTime.Now;
                }
            }
        }
    }


}
