/*
 * Runs a flight-simulator telemetry source that has two parts: a FlightSimulatorReader listening
 * on port 25646, and a helper executable that this class starts itself. The constructor first
 * kills any running SimHubFS processes and then launches a new one. The helper's output and error
 * lines are forwarded to the log. The raw status is mapped to speed, RPM and orientation. Running
 * and paused states come from the reader. The game is always reported as in race and never in
 * menus. Exit detaches the exit handler, kills the helper and disposes the reader.
 */
using GameReaderCommon;
using System;
using System.Diagnostics;

namespace GSIReader.FlightSimulator
{

    public class FlightSimulatorManager : SimpleGameManagerBase<FSStatus, FlightSimulatorReader>
    {
        /// <summary>
        /// AirSpeedTrue is multiplied by 1.852, the number of kilometres in a nautical mile, which
        /// turns knots into km/h; 100 knots gives 185.2 km/h.
        /// </summary>
        protected override double GD_SpeedKmh() => data.GameNewData.Raw.AirSpeedTrue * 1.852;
        /// <summary>
        /// The path is virtual so a derived manager can point at another helper executable. It is
        /// relative, so it depends on where the process resolves relative paths.
        /// </summary>
        public virtual string TelemetryEnablerPath => @"_Addons\GamePlugins\FlightSimulator\SimHubFS.exe";
        /// <summary>
        /// Assigned only after the helper has started. If anything in the second try block throws
        /// first, it stays null, which Exit tolerates through its null-conditional checks.
        /// </summary>
        public Process TelemetryApp { get; }

        protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new Feedback.FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                GearGrinding = false,
                RPM = true,
                WheelsRumble = false,
                Speed = true,
                SuspensionVelocity = false,
                WheelsSlip = false,
                WheelsRPS = false,
                WheelsSpeed = false,
                YawPitchRoll = true,
                Sway = true
            };
        }

        protected override double GD_Rpms() => data.GameNewData.Raw.RPM;

        protected override Feedback.FeedbackData GD_FeedbackData()
        {
            bool test = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;
            // Only DefaultMaxSpeed (200) is set, so every per-wheel feedback value keeps the
            // default of a new FeedbackData.
            Feedback.FeedbackData results = new Feedback.FeedbackData()
            {
                DefaultMaxSpeed = 200
            };

            return results;
        }

        protected override double GD_MaxRpm() => data.GameNewData.Raw.MaxRPM;

        public FlightSimulatorManager() : base()
        {
            try
            {
                // Leftover SimHubFS instances are killed before a new helper is started, so an
                // earlier instance does not keep running beside the one this manager launches.
                Process[] processes = Process.GetProcessesByName("SimHubFS");

                foreach (Process p in processes)
                {
                    // Each Process handle is disposed after Kill. An exception from any Kill jumps
                    // to the catch and leaves the remaining processes in the array untouched.
                    using (p)
                    {
                        p.Kill();
                    }
                }
            }
            catch (Exception e)
            {
                SimHub.Logging.Current.Error("Can't stop existing FS2020 telemetry plugin : " + e.ToString());
            }

            try
            {
                // The reader is created before the helper is started. If creating it throws, the
                // helper is never launched and TelemetryApp stays null.
                datareader = new FlightSimulatorReader(25646);

                Process p = new Process();
                // Without a shell, with no window and with both streams redirected, the helper
                // runs hidden, and everything it prints reaches OutputHandler instead of a
                // console.
                p.StartInfo = new ProcessStartInfo()
                {
                    FileName = TelemetryEnablerPath,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                p.OutputDataReceived += OutputHandler;
                p.ErrorDataReceived += OutputHandler;
                p.Exited += Proc_Exited;
                // Exited is raised only when EnableRaisingEvents is true, so Proc_Exited depends
                // on this line.
                p.EnableRaisingEvents = true;
                p.Start();
                // The asynchronous line reads can only begin after Start; starting them earlier
                // throws.
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                TelemetryApp = p;
            }
            catch (Exception e)
            {

                SimHub.Logging.Current.Error("Can't stop existing NascarHeat4 telemetry plugin : " + e.ToString());
            }
        }

        /// <summary>
        /// Fires whenever the helper ends while this handler is attached, whether it crashes or is
        /// killed from outside. Exit removes the handler before its own Kill, so a normal shutdown
        /// is not logged as an error.
        /// </summary>
        private void Proc_Exited(object sender, EventArgs e)
        {
            SimHub.Logging.Current.Error("FS2020 Telemetry aquisition process unexpectedly exited (Did you enable Simconnect option during SimHub installation ?)");
        }

        private void OutputHandler(object sender, DataReceivedEventArgs e)
        {
            // Empty lines are dropped, and so is the null Data that signals the end of a
            // redirected stream.
            if (!string.IsNullOrEmpty(e.Data))
            {
                SimHub.Logging.Current.Info("Flight Sim Game Telemetry : " + e.Data);
            }
        }

        public override void Exit()
        {
            try
            {
                // `HasExited == false` is false both when TelemetryApp is null and when the helper
                // has already exited, so Kill runs only against a live helper.
                if (TelemetryApp?.HasExited == false)
                {
                    // stop it right now
                    // Don't report user is stopping the telemetry tool as an error
                    TelemetryApp.Exited -= Proc_Exited;
                    TelemetryApp?.Kill();
                }
            }
            catch (Exception e)
            {
                SimHub.Logging.Current.Error("Can't stop FS2020 telemetry plugin : " + e.ToString());
            }
            // Runs outside the try block, so the reader is disposed even when stopping the helper
            // failed.
            datareader.Dispose();
        }

        protected override void PreParseData()
        {
            return;
        }

        /// <summary>
        /// Pitch and Bank are converted from radians to degrees and negated; 0.1 rad becomes about
        /// -5.73°. MagneticHeading is passed through without conversion.
        /// </summary>
        protected override double GD_OrientationPitch() => -GeometryUtilities.RadianToDegree(data.GameNewData.Raw.Pitch);
        protected override double GD_OrientationRoll() => -GeometryUtilities.RadianToDegree(data.GameNewData.Raw.Bank);
        protected override double GD_OrientationYaw() => data.GameNewData.Raw.MagneticHeading;

        public override FSStatus GetDataSample()
        {
            return new FSStatus();
        }

        /// <summary>
        /// Always true, and IsGameInMenus is always false, so running and paused state come only
        /// from the reader.
        /// </summary>
        public override bool IsGameInRace()
        {
            return true;
        }

        protected override FSStatus GetNewRawData()
        {
            return datareader.LatestData;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            // IsPaused and IsRunning are delegated to the reader, which owns the connection state.
            return datareader.IsPaused;
        }

        protected override bool IsGameRunning()
        {
            return datareader.IsRunning;
        }
    }

}
