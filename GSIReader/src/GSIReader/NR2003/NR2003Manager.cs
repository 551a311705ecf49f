/*
 * Feeds NR2003 telemetry into SimpleGameManagerBase from a shared-memory reader, and keeps a
 * separate exporter process running beside it. The constructor starts the reader and launches the
 * exporter. A background task waits for that process to exit and starts it again until Exit sets
 * the exiting flag. IsGameRunning copies the latest sample into LastData and counts the game as
 * running only while UpdateId keeps changing. GetNewRawData hands that same sample on, and the GD_
 * getters map its fields to output values, scaling units where needed.
 */
using AcTools.Utils.Helpers;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using log4net.Repository.Hierarchy;
using SimHub.PackageManager;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GSIReader.NR2003 {
    [GameInstallManager(typeof(NR2003InstallManager))]
    public class NR2003Manager : SimpleGameManagerBase<NR2003Reader.Telemetry, SharedMemoryReaderLegacy<NR2003Reader.Telemetry>> {
        /// <summary>
        /// Wall-clock time when UpdateId last changed. It starts at DateTime.MinValue, so
        /// IsGameRunning reports false until the first change is seen.
        /// </summary>
        DateTime lastUpdate;

        /// <summary>
        /// The exporter process this manager launched; the watcher task sets it back to null once
        /// that process exits.
        /// </summary>
        Process TelemetryApp { get; set; }
        /// <summary>
        /// FileInfo resolves this relative path against the process working directory. The file
        /// name without its extension is also the name used to find running copies. It is virtual,
        /// so a subclass can point elsewhere.
        /// </summary>
        public virtual string TelemetryEnablerPath => @"_Addons\GamePlugins\NR2003\NR2003TelemetryExporter.exe";

        /// <summary>
        /// Most recent sample, copied out of shared memory by IsGameRunning and returned unchanged
        /// by GetNewRawData.
        /// </summary>
        public NR2003Reader.Telemetry LastData;

        /// <summary>
        /// Relaunches the exporter after automatic configuration, killing any copy that is already
        /// running first.
        /// </summary>
        public override void AutomaticConfigurationApplied() {
            StartReaderProcess();
        }

        void StartReaderProcess() {
            // Running exporters are killed before the package check, so a missing SimHub.NR2003
            // package leaves none running.
            KillExistingReaders();
            SimHubPackageManager mananger = new SimHubPackageManager();
            if (!mananger.IsInstalled("SimHub.NR2003")) {
                SimHub.Logging.Current.Error("Wrong version of the NR2003 telemetry plugin");
                return;
            }
            // A new exporter starts only when no process with its file name is found.
            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(TelemetryEnablerPath)).Length == 0) {
                try {
                    Process proc = new Process();

                    proc.StartInfo.FileName = new FileInfo(TelemetryEnablerPath).FullName;
                    proc.StartInfo.WorkingDirectory = new FileInfo(TelemetryEnablerPath).Directory.FullName;
                    // Shell execution must be off for stream redirection; both stdout and stderr
                    // go to OutputHandler, which logs them.
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.RedirectStandardError = true;
                    proc.StartInfo.CreateNoWindow = true;
                    proc.EnableRaisingEvents = true;
                    proc.Start();
                    proc.OutputDataReceived += new DataReceivedEventHandler(OutputHandler);
                    proc.ErrorDataReceived += new DataReceivedEventHandler(OutputHandler);
                    // The handlers are attached before the asynchronous reads begin, so every line
                    // read is delivered to them.
                    proc.BeginOutputReadLine();
                    proc.BeginErrorReadLine();
                    // The watcher blocks on a pool thread until the exporter exits, then clears
                    // TelemetryApp. Unless Exit has set exiting, it calls StartReaderProcess
                    // again, and each restart creates its own watcher.
                    Task.Run(() => { proc.WaitForExit(); TelemetryApp = null; if(!exiting) { StartReaderProcess(); } });
                    TelemetryApp = proc;
                } catch (Exception e) {
                    SimHub.Logging.Current.Error("Can't start NR2003 telemetry plugin : " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Kills every process that shares the exporter's file name, including ones this manager
        /// did not start. An exception from any call ends the loop and is logged.
        /// </summary>
        private void KillExistingReaders() {
            try {
                Process[] existing = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(TelemetryEnablerPath));
                foreach (var e in existing) {
                    e.Kill();
                }

            } catch (Exception e) {
                SimHub.Logging.Current.Error("Can't stop existing NR2003 telemetry plugin : " + e.ToString());
            }
        }

        /// <summary>
        /// Set by Exit so the watcher task stops relaunching the exporter.
        /// </summary>
        bool exiting;

        /// <summary>
        /// Logs each non-empty line the exporter writes; a null Data marks the end of a stream and
        /// is skipped.
        /// </summary>
        void OutputHandler(object sender, DataReceivedEventArgs e) {
            if (!string.IsNullOrEmpty(e.Data)) {
                SimHub.Logging.Current.Info("NR2003 Telemetry : " + e.Data);
            }
        }

        public NR2003Manager() {
            // The reader is started before the exporter is launched.
            datareader = new SharedMemoryReaderLegacy<NR2003Reader.Telemetry>($@"Local\SHNR2003");
            datareader.Start();
            StartReaderProcess();
        }

        protected override int GD_Position() {
            // FindIndex gives the player's zero-based slot in the standings, so index 2 gives
            // position 3. A player who is not listed gives -1, and the position becomes 0.
            return NewData.Raw.Standings.position.FindIndex(i => i.carIdx == NewData.Raw.CarsDataPLayerId) + 1;
        }

        /// <summary>
        /// Every call also reads a new sample into LastData. The game counts as running only if
        /// UpdateId changed within the last second; a value frozen for 1.5 s makes this false.
        /// </summary>
        protected override bool IsGameRunning() {
            if (datareader.IsRunning) {
                var old = LastData;
                LastData = datareader.Data();

                if (old.UpdateId != LastData.UpdateId) {
                    lastUpdate = DateTime.Now;
                }
                return (DateTime.Now - lastUpdate).TotalSeconds < 1;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Local velocity is not reported; wheel RPS is filled in GD_FeedbackData.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual) => new FeedbackCapabilities {
            Speed = true,
            Brake = true,
            Throttle = true,
            Gear = true,
            RPM = true,
            WheelsRPS = true,
            GroundSpeed = true,
            LocalVelocity = false
        };

        protected override FeedbackData GD_FeedbackData() {
            // Wheel RPS is filled only when the game runs and a previous sample exists; otherwise
            // the result keeps FeedbackData's initial values.
            var validData = (data.GameRunning && data.GameOldData != null);
            FeedbackData result = new FeedbackData() {
                DefaultMaxSpeed = 150
            };

            if (validData) {
                for (int i = 0; i < 4; i++) {
                    // Dividing by 2π turns radians per second into revolutions per second, so
                    // 62.83 gives 10.
                    result.WheelRPS[i] = NewData.Raw.WheelData.w[i].v * (1 / (2 * Math.PI));
                }
            }
            return result;
        }

        /// <summary>
        /// Lap time is the current sample time, plus the milliseconds-since-header field in seconds,
        /// minus the time of the last crossing.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime() {
            // Returns zero when there is no player cars entry or its driver entry is not filled.
            // Example: time 120.0, 250 ms since the header and a crossing at 90.0 give 30.25 s.
            var cd = NewData.Raw.GetPlayerCarsData();
            if (cd == null || !cd.Value.DriverEntryFilled) {
                return TimeSpan.Zero;
            }
            return TimeSpan.FromSeconds(NewData.Raw.SampleHeader.time + NewData.Raw.ElapsedMsSinceLastHeader / 1000.0 - cd.Value.LastLapCrossing.crossedAt);
        }

        protected override int GD_Flag_Green() {
            // sessionFlag 0 maps to green and 1 to yellow; any other value reports neither flag.
            return NewData.Raw.SessionInfo.sessionFlag == 0 ? 1 : 0;
        }

        protected override int GD_Flag_Yellow() {
            return NewData.Raw.SessionInfo.sessionFlag == 1 ? 1 : 0;
        }

        protected override double[] GD_CarCoordinates() {
            // Each element of ChassisData.r is widened to double, keeping its order.
            return NewData.Raw.ChassisData.r.Select(i => (double)i).ToArray();
        }

        protected override double? GD_BrakeBias() {
            // Scaled by 100, so 0.55 becomes 55.
            return NewData.Raw.CarSetup.brakeBias * 100;
        }

        protected override double GD_SpeedKmh() {
            // Multiplying by 3.6 turns metres per second into km/h, so 50 gives 180.
            return NewData.Raw.MemVelocity * 3.6;
        }

        protected override string GD_Gear() {
            return GetGear(NewData.Raw.DriverInput.gear);
        }

        protected override double GD_Rpms() {
            return NewData.Raw.MemRpm;
        }

        protected override double GD_OilPressure() {
            return NewData.Raw.GaugeData.oilPress;
        }

        protected override double GD_OilTemperature() {
            return NewData.Raw.GaugeData.oilTemp;
        }

        protected override double GD_WaterTemperature() {
            return NewData.Raw.GaugeData.waterTemp;
        }

        protected override double GD_Brake() {
            // Brake and throttle are scaled by 100, so 0.5 reads as 50.
            return NewData.Raw.DriverInput.brake * 100;
        }

        protected override double GD_Throttle() {
            return NewData.Raw.DriverInput.throttle * 100;
        }

        protected override double GD_Clutch() {
            // Clutch is inverted before scaling: a raw 1 gives 0 and a raw 0 gives 100.
            return (1 - NewData.Raw.DriverInput.clutch) * 100;
        }

        protected override double GD_TrackPositionPercent() {
            return NewData.Raw.ChassisData.trkPct;
        }

        protected override string GD_TrackId() {
            return NewData.Raw.CurrentWeekend.track;
        }

        protected override double GD_TrackLength() {
            return NewData.Raw.CurrentWeekend.trackLength;
        }

        protected override string GD_CarId() {
            // Null when the player has no cars entry; GD_CarModel reuses this same value.
            var carsData = NewData.Raw.GetPlayerCarsData();
            if (carsData == null) {
                return null;
            }
            return carsData.Value.DriverEntry.carFile;
        }

        protected override string GD_CarModel() {
            return GD_CarId();
        }

        protected override TimeSpan GD_BestLapTime() {
            var carsData = NewData.Raw.GetPlayerCarsData();
            // A missing player entry gives 0 seconds, which is TimeSpan.Zero; GD_LastLapTime works
            // the same way.
            return TimeSpan.FromSeconds((carsData?.BestLapTime).GetValueOrDefault());
        }

        protected override TimeSpan GD_LastLapTime() {
            var carsData = NewData.Raw.GetPlayerCarsData();
            return TimeSpan.FromSeconds((carsData?.LastLapTime).GetValueOrDefault());
        }

        protected override string GD_TrackName() {
            // The track name repeats the track id, and no track configuration is reported.
            return GD_TrackId();
        }

        protected override string GD_TrackConfig() {
            return null;
        }

        protected override int GD_CompletedLaps() {
            var completedLaps = 0;
            var carsData = NewData.Raw.GetPlayerCarsData();

            // Completed laps are the current lap minus one, floored at 0. Lap 5 gives 4, and a
            // missing entry gives 0 - 1, which the floor raises to 0.
            return Math.Max(completedLaps, (carsData?.CurrentLap).GetValueOrDefault() - 1);
        }

        protected override double GD_MaxRpm() {
            // A fixed value, not read from the game.
            return 10000;
        }

        public override void Exit() {
            // exiting is set before the kill, so the watcher task sees it when the process ends
            // and does not relaunch.
            exiting = true;
            try {
                // Only the process this manager started is killed here, unlike in
                // KillExistingReaders.
                TelemetryApp?.Kill();

            } catch (Exception e) {
                SimHub.Logging.Current.Error("Can't stop existing NR2003 telemetry plugin : " + e.ToString());
            }
            datareader?.Stop();
        }

        public override NR2003Reader.Telemetry GetDataSample() {
            // The sample is passed as an object by reference to
            // SharedMemoryHelper.FillSharedMemory and then cast back.
            object i = new NR2003Reader.Telemetry();
            SharedMemoryHelper.FillSharedMemory(ref i);
            return (NR2003Reader.Telemetry)i;
        }

        public override bool IsGameInRace() {
            return NewData.Raw.DriverInCar.inCar;
        }

        protected override double GD_OrientationPitch() {
            // Pitch comes from q[1] with its sign flipped, roll from q[2] and yaw from q[0], each
            // converted from radians to degrees.
            return -GeometryUtilities.RadianToDegree(NewData.Raw.ChassisData.q[1]);
        }

        protected override double GD_OrientationRoll() {
            return GeometryUtilities.RadianToDegree(NewData.Raw.ChassisData.q[2]);
        }

        protected override double GD_OrientationYaw() {
            return GeometryUtilities.RadianToDegree(NewData.Raw.ChassisData.q[0]);
        }

        protected override NR2003Reader.Telemetry GetNewRawData() {
            // Reads nothing itself; it returns the sample IsGameRunning last stored.
            return LastData;
        }

        protected override bool IsGameInMenus() {
            return false;
        }

        protected override bool IsGamePaused() {
            return NewData.Raw.GameIsPaused.paused;
        }

        protected override double GD_TyrePressureFrontLeft() {
            // Each tyre pressure is the raw w[i].pressure times 0.1450377377, so 200 becomes about
            // 29.0. Indices 0 to 3 serve front left, front right, rear left and rear right.
            return NewData.Raw.TireData.w[0].pressure * 0.1450377377;
        }

        protected override double GD_TyrePressureFrontRight() {
            return NewData.Raw.TireData.w[1].pressure * 0.1450377377;
        }

        protected override double GD_TyrePressureRearLeft() {
            return NewData.Raw.TireData.w[2].pressure * 0.1450377377;
        }

        protected override double GD_TyrePressureRearRight() {
            return NewData.Raw.TireData.w[3].pressure * 0.1450377377;
        }

        protected override double GD_TyreTemperatureFrontLeft() {
            // The average of the three tread readings, indexed 0 inner, 1 outer, 2 middle.
            return NewData.Raw.TireData.w[0].temp.Average();
        }

        protected override double GD_TyreTemperatureFrontRight() {
            return NewData.Raw.TireData.w[1].temp.Average();
        }

        protected override double GD_TyreTemperatureRearLeft() {
            return NewData.Raw.TireData.w[2].temp.Average();
        }

        protected override double GD_TyreTemperatureRearRight() {
            return NewData.Raw.TireData.w[3].temp.Average();
        }

        protected override double GD_TyreTemperatureFrontLeftInner() {
            return NewData.Raw.TireData.w[0].temp[0];
        }

        protected override double GD_TyreTemperatureFrontRightInner() {
            return NewData.Raw.TireData.w[1].temp[0];
        }

        protected override double GD_TyreTemperatureRearLeftInner() {
            return NewData.Raw.TireData.w[2].temp[0];
        }

        protected override double GD_TyreTemperatureRearRightInner() {
            return NewData.Raw.TireData.w[3].temp[0];
        }

        protected override double GD_TyreTemperatureFrontLeftMiddle() {
            return NewData.Raw.TireData.w[0].temp[2];
        }

        protected override double GD_TyreTemperatureFrontRightMiddle() {
            return NewData.Raw.TireData.w[1].temp[2];
        }

        protected override double GD_TyreTemperatureRearLeftMiddle() {
            return NewData.Raw.TireData.w[2].temp[2];
        }

        protected override double GD_TyreTemperatureRearRightMiddle() {
            return NewData.Raw.TireData.w[3].temp[2];
        }

        protected override double GD_TyreTemperatureFrontLeftOuter() {
            return NewData.Raw.TireData.w[0].temp[1];
        }

        protected override double GD_TyreTemperatureFrontRightOuter() {
            return NewData.Raw.TireData.w[1].temp[1];
        }

        protected override double GD_TyreTemperatureRearLeftOuter() {
            return NewData.Raw.TireData.w[2].temp[1];
        }

        protected override double GD_TyreTemperatureRearRightOuter() {
            return NewData.Raw.TireData.w[3].temp[1];
        }
        protected override void PreParseData()
        {
            
        }
        public static string GetGear(int gear) {
            // 0 is neutral and -1 is reverse. Any other value is printed as is, so 3 gives "3" and
            // -2 gives "-2".
            if (gear == 0) {
                return "N";
            }
            if (gear == -1) {
                return "R";
            }
            return gear.ToString();
        }
    }
}
