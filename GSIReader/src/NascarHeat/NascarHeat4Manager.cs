/*
 * Turns Nascar Heat UDP telemetry into the common game data. The constructor opens a
 * NascarHeatReader on port 11080. It then kills any running copy of the telemetry enabler program
 * and starts a fresh one whose output is logged. Exit kills that program and disposes the reader.
 * GetNewRawData hands the reader's latest packet on, the GD_ overrides read NewData.Raw to map
 * fields and convert units, and GD_FeedbackData compares the newest and previous packets to derive
 * per-wheel rates.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Logging;
using System;
using System.Diagnostics;
using System.IO;

namespace GSIReader.NascarHeat
{
    public class NascarHeat4Manager : SimpleGameManagerBase<Telemetry, NascarHeatReader>
    {
        /// <summary>
        /// Set only when the constructor starts the enabler; it stays null if that start throws,
        /// and then Exit's null-conditional Kill does nothing.
        /// </summary>
        public Process TelemetryApp { get; }

        protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            // SuspensionVelocity, WheelsSlip and WheelsSpeed are declared here because
            // GD_FeedbackData fills exactly those three per-wheel arrays.
            return new Feedback.FeedbackCapabilities { Brake=true,Gear=true,GearGrinding=false,RPM=true,WheelsRumble=false,Speed=true,SuspensionVelocity=true,WheelsSlip=true,WheelsRPS=false,WheelsSpeed=true,YawPitchRoll=false,Sway=true};
        }

        protected override Feedback.FeedbackData GD_FeedbackData()
        {
            // Feedback is computed only while the game runs, the car is faster than 1 km/h and a
            // previous packet exists, because the suspension rate needs two packets; otherwise an
            // empty FeedbackData carrying only DefaultMaxSpeed is returned.
            bool enabled = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;
            var fbd = new Feedback.FeedbackData { DefaultMaxSpeed = 150 };
            if (enabled)
            {
                var newWheels = data.GameNewData.Raw.LCarPacket.GetWheels();
                var oldWheels = data.GameOldData.Raw.LCarPacket.GetWheels();
                for (int i = 0; i < 4; i++)
                {
                    // Rate of change of each wheel's wheel_vert_pressure between the previous and
                    // newest packets: a rise of 0.5 over 0.02 s gives 25 per second.
                    fbd.SuspensionVelocity[i] = (newWheels[i].wheel_vert_pressure - oldWheels[i].wheel_vert_pressure) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                }

                for (int i = 0; i < 4; i++)
                {
                    fbd.WheelSlip[i] = newWheels[i].wheel_slip;
                }

                for (int i = 0; i < 4; i++)
                {
                    // Divides each wheel's speed by 2π, so a raw 6.283 becomes 1.0.
                    fbd.WheelSpeed[i] = newWheels[i].speed/(2.0*Math.PI);
                }
            }
            return fbd;
        }

        public virtual string TelemetryEnablerPath
        {
            // Virtual and read inside the constructor, so a subclass override applies there even
            // before the subclass constructor body runs; its file name without extension is the
            // process name searched for.
            get { return @"_Addons\GamePlugins\MonsterGames\MonsterGamesTelemetryEnabler.exe"; }
        }

        public NascarHeat4Manager()
        {
            datareader = new NascarHeatReader(11080);
            try {
                // Kills every running copy of the enabler and waits for each one to exit, so that
                // the check below finds none and one fresh instance is started; any failure is
                // logged and construction continues.
                foreach (var process in Process.GetProcessesByName($"{Path.GetFileNameWithoutExtension(TelemetryEnablerPath)}"))
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            catch (Exception e) {
                Current.Error($"Can't stop existing NascarHeat4 telemetry plugin : {e}");
            }
            // Starts the enabler only if no copy survived the kill loop.
            if (Process.GetProcessesByName($"{Path.GetFileNameWithoutExtension(TelemetryEnablerPath)}").Length == 0)
            {
                try
                {
                    Process process = new Process();
                    // No shell and no window, with stdout and stderr redirected so their lines
                    // reach OutputHandler and the log instead of a console.
                    process.StartInfo = new ProcessStartInfo
                    {
                        FileName = TelemetryEnablerPath,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true
                    };
                    process.OutputDataReceived += new DataReceivedEventHandler(OutputHandler);
                    process.ErrorDataReceived += new DataReceivedEventHandler(OutputHandler);
                    process.Start();
                    // Start the asynchronous read of the output streams.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    TelemetryApp = process;
                }
                catch (Exception e)
                {
                    Current.Error($"Can't stop existing NascarHeat4 telemetry plugin : {e}");
                }
            }
        }

        private void OutputHandler(object sender, DataReceivedEventArgs e)
        {
            // Skips the null Data raised when a redirected stream closes, as well as blank lines.
            if (!string.IsNullOrEmpty(e.Data))
            {
                Current.Info($"Monster Game Telemetry : {e.Data}");
            }
        }

        public override void Exit()
        {
            try
            {
                // Kills only the instance this manager started, then disposes the reader so it
                // stops receiving.
                TelemetryApp?.Kill();
            }
            catch (Exception e)
            {
                Current.Error($"Can't stop NascarHeat telemetry plugin : {e}");
            }

            datareader.Dispose();
        }

        protected override double GD_SpeedKmh()
        {
            // Multiplying by 3.6 converts metres per second to km/h: 50 becomes 180.
            return NewData.Raw.LCarPacket.speed * 3.6;
        }

        protected override string GD_Gear()
        {
            // Raw gear 0 maps to "N", -1 to "R", and any other value, such as 3, to its digits.
            var gear=NewData.Raw.LCarPacket.gear;
            if (gear == 0)
                return "N";
            if (gear == -1)
                return "R";

            return gear.ToString();
        }

        protected override double GD_OilTemperature()
        {
            // Fahrenheit-to-Celsius formula: a raw 212 gives 100; the water temperature below uses
            // the same conversion.
            return (NewData.Raw.CarComponentStatus.OilTemp-32)*5/9;
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.CarComponentStatus.FuelLiters;
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.FuelCapacityLiters;
        }
        protected override double? GD_EstimatedFuelRemaingLaps()
        {
            // A zero or negative per-lap estimate returns 0 instead of dividing; 40 litres at 2.5
            // per lap gives 16 laps.
            if (NewData.Raw.CarComponentStatus.EstimatedFuelPerLapLiters > 0)
                return (double)(NewData.Raw.CarComponentStatus.FuelLiters /
                   NewData.Raw.CarComponentStatus.EstimatedFuelPerLapLiters);
            return 0;
        }

        protected override double GD_WaterTemperature()
        {
            return (NewData.Raw.CarComponentStatus.water_temp - 32) * 5 / 9;
        }

        protected override double GD_TyreWearFrontLeft()
        {
            // Wear is scaled by 100, so 0.25 reads as 25; indices 0 and 1 feed the front left and
            // front right getters.
            return NewData.Raw.CarComponentStatus.TireStatus[0].Wear*100;
        }

        protected override double GD_TyreWearFrontRight()
        {
            return NewData.Raw.CarComponentStatus.TireStatus[1].Wear * 100;
        }

        protected override double GD_TyreWearRearLeft()
        {
            // The rear wheels use tyre indices 2 and 3.
            return NewData.Raw.CarComponentStatus.TireStatus[2].Wear * 100;
        }

        protected override double GD_TyreWearRearRight()
        {
            return NewData.Raw.CarComponentStatus.TireStatus[3].Wear * 100;
        }

        protected override double GD_Rpms()
        {
           // Scales the raw value by 5/4.6, so 4600 reads as 5000.
           return NewData.Raw.LCarPacket.Rpm*(5.0/4.6);
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.ElapsedLapTime,TimeSpan.Zero);
        }

        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.FastestLap, TimeSpan.Zero);
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.LastLapTime, TimeSpan.Zero);
        }
        protected override string GD_TrackName()
        {
            return NewData.Raw.TrackFullName;
        }

        public override Feedback.FeedbackCapabilities GetFeedbackCapabilities()
        {
            return base.GetFeedbackCapabilities();
        }
        protected override double GD_MaxRpm()
        {
            // A fixed ceiling, not read from the packet.
            return 10000;
        }

        /// <summary>
        /// Orientation is not taken from the packet, so all three axes report 0.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            return 0;
        }

        protected override double GD_OrientationRoll()
        {
            return 0;
        }

        protected override double GD_OrientationYaw()
        {
            return 0;
        }
        [NotAvailable]
        protected override double? GD_AccelerationSway()
        {
            // Sway uses AccelerationX as sent, while heave and surge below negate Y and Z;
            // flipping a sign here reverses that motion axis.
            return NewData.Raw.MotionValues.AccelerationX;
        }

        [NotAvailable]
        protected override double? GD_AccelerationHeave()
        {
            return -NewData.Raw.MotionValues.AccelerationY;
        }

        [NotAvailable]
        protected override double? GD_AccelerationSurge()
        {
            return -NewData.Raw.MotionValues.AccelerationZ;
        }
        public override Telemetry GetDataSample()
        {
            // The nested CarComponentStatus and LCarPacket are created so that the sample's
            // sub-objects are not null.
            return new Telemetry {CarComponentStatus=new CarComponentStatus(),LCarPacket=new TelemetryCarPacket()};
        }

        public override bool IsGameInRace()
        {
            // Always reports in race and never in menus; pause state comes only from the packet's
            // IsPaused.
            return true;
        }

        protected override Telemetry GetNewRawData()
        {
            return datareader.LatestData;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            return data.GameNewData.Raw.IsPaused;
        }

        protected override int GD_CompletedLaps()
        {
            // One less than CurrentLap: 3 yields 2, and 0 yields -1.
            return data.GameNewData.Raw.CurrentLap-1;
        }

        protected override double GD_Brake()
        {
            return data.GameNewData.Raw.Brake;
        }

        protected override double GD_Throttle()
        {
            return data.GameNewData.Raw.Throttle;
        }

        protected override bool IsGameRunning()
        {
            // Running state comes from the reader, not from a check of the game process.
            return datareader.IsRunning;
        }

        protected override void PreParseData()
        {
        }
    }
    /// <summary>
    /// Uses the Nascar Heat 4 handling unchanged, including port 11080 and the same enabler path.
    /// </summary>
    public class NascarHeat5Manager : NascarHeat4Manager
    {
    }
}
