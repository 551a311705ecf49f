/*
 * Reads Train Simulator telemetry through a TrainSimulatorReader on UDP port 11081 and maps a few
 * of its fields to the common game data. The constructor kills any running bridge program and
 * launches a fresh one, which Exit kills before disposing the reader. DeSerialize rebuilds a typed
 * TrainSimulatorTelemetry from a packet's entry dictionary. Motion, orientation, pause and menu
 * state are not supplied.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace GSIReader.TrainSimulator
{
    public class TrainSimulatorManager : SimpleGameManagerBase<TrainSimulatorTelemetry, TrainSimulatorReader>
    {
        protected override TrainSimulatorTelemetry DeSerialize(ref TrainSimulatorTelemetry value)
        {
            // Note we are hijacking this to actually return an Object of the data type
            var json = JsonConvert.SerializeObject(value.TelemeryEntries);
            // Properties are filled from the dictionary's JSON by matching key names, and the
            // dictionary is then rebuilt from the same JSON so that keys without a matching
            // property are kept.
            var result = JsonConvert.DeserializeObject<TrainSimulatorTelemetry>(json);
            result.TelemeryEntries = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            return result;
        }

        public virtual string TelemetryEnablerPath
        {
            get { return @"_Addons\GamePlugins\TrainSimulator\TrainSimulatorBridge.exe"; }
        }

        public Process TelemetryApp { get; }
        public TrainSimulatorManager()
        {
            datareader = new TrainSimulatorReader(11081);
            try
            {
                // Kills every running copy of the bridge and waits for each to exit, so that only
                // the instance started below remains; any failure is logged without stopping
                // construction.
                foreach (var process in Process.GetProcessesByName($"{Path.GetFileNameWithoutExtension(TelemetryEnablerPath)}"))
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            catch (Exception e)
            {
                Current.Error($"Can't stop existing TrainSimulator telemetry plugin : {e}");
            }

            if (Process.GetProcessesByName($"{Path.GetFileNameWithoutExtension(TelemetryEnablerPath)}").Length == 0)
            {
                try
                {
                    // Started through Process.Start(string), without the output redirection the
                    // Nascar manager sets up; TelemetryApp stays null if this throws.
                    TelemetryApp = Process.Start(TelemetryEnablerPath);
                }
                catch (Exception e)
                {
                    Current.Error($"Can't stop existing TrainSimulator telemetry plugin : {e}");
                }
            }
        }

        [NotAvailable]
        protected override double? GD_AccelerationSway()
        {
            return null;
        }

        [NotAvailable]
        protected override double? GD_AccelerationHeave()
        {
            return null;
        }

        [NotAvailable]
        protected override double? GD_AccelerationSurge()
        {
            return null;
        }
        protected override double GD_SpeedKmh()
        {
            // Prefers the KPH reading and falls back to MPH times 1.609344 only when KPH is
            // exactly 0: 50 mph gives about 80.47 km/h. A train at rest also takes this branch and
            // reports 0 if MPH is 0.
            if (NewData.Raw.SpeedometerKPH != 0)
                return NewData.Raw.SpeedometerKPH;
            return NewData.Raw.SpeedometerMPH *1.609344;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.RPM;
        }

        protected override double GD_MaxRpm()
        {
            return NewData.Raw.RPM_max;
        }
        public override void Exit()
        {
            try
            {
                TelemetryApp?.Kill();
            }
            catch (Exception e)
            {
                Current.Error($"Can't stop TrainSimulator telemetry plugin : {e}");
            }

            datareader.Dispose();
        }

        protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities()
{
            // Only brake, RPM and speed are declared, and gear is off because this class has no
            // gear override.
            return new Feedback.FeedbackCapabilities {Brake=true,Gear=false,RPM=true,Speed=true};
        }
        protected override double GD_MaxFuel()
        {
            return NewData.Raw.FuelLevel_max;
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.FuelLevel;
        }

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
        public override TrainSimulatorTelemetry GetDataSample()
        {
            return new TrainSimulatorTelemetry();
        }

        public override bool IsGameInRace()
        {
            return true;
        }

        protected override TrainSimulatorTelemetry GetNewRawData()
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
            // Running means a packet has arrived and it named a locomotive engine; before the
            // first packet LatestData is null and this returns false.
            return datareader.LatestData?.LocoEngineName != null;
        }

        protected override void PreParseData()
        {
        }
    }
}
