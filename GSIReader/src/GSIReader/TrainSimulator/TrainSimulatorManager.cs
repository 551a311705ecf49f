/*
 * Connects a train simulator to the telemetry pipeline through a separate bridge executable that
 * sends JSON over UDP port 11081. The constructor kills any running copy of that executable and
 * starts a new one, and Exit kills the copy it started and disposes the reader. The set of known
 * telemetry field names is built lazily by GetDataSample, from a JSON file under PluginsData or
 * from the empty telemetry object's own properties. GetNewRawData adds newly seen field names from
 * each packet, saves the file and publishes a fresh sample. GetNewRawData uses Keys without a null
 * check, so GetDataSample has to run first.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using TaltaZa;
using Newtonsoft.Json;

namespace GSIReader.TrainSimulator
{
    public class TrainSimulatorManager : SimpleGameManagerBase<TrainSimulatorTelemetry, TrainSimulatorReader>
    {
        /// <summary>
        /// Known telemetry field names, persisted to TelemetryKeys.json. It stays null until
        /// GetDataSample assigns it.
        /// </summary>
        HashSet<string> Keys;
        protected override TrainSimulatorTelemetry DeSerialize(ref TrainSimulatorTelemetry value)
        {
            // Serializes only the entries dictionary and reads it back twice. This fills both the
            // typed properties and a new dictionary from one snapshot, producing an object
            // separate from the input.
            var json = JsonConvert.SerializeObject(value.TelemeryEntries);
            var res = JsonConvert.DeserializeObject<TrainSimulatorTelemetry>(json);
            res.TelemeryEntries = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            return res;
        }

        /// <summary>
        /// The path is relative, so Process.Start resolves it from the working directory. Its file
        /// name without extension is also the process name searched for below.
        /// </summary>
        public virtual string TelemetryEnablerPath => @"_Addons\GamePlugins\TrainSimulator\TrainSimulatorBridge.exe";

        public Process TelemetryApp { get; }

        public TrainSimulatorManager()
        {
            datareader = new TrainSimulatorReader(11081);


            try
            {
                // Each existing bridge process is killed and waited on, so the check below
                // normally finds none and a single fresh instance is started.
                foreach (var p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(TelemetryEnablerPath)))
                {
                    p.Kill();
                    p.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                SimHub.Logging.Current.Error("Can't stop existing TrainSimulator telemetry plugin : " + ex.ToString());
            }

            // The bridge is started only when no copy is still running. If the start throws or is
            // skipped, TelemetryApp stays null.
            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(TelemetryEnablerPath)).Length == 0)
            {
                try
                {
                    TelemetryApp = Process.Start(TelemetryEnablerPath);
                }
                catch (Exception ex)
                {
                    SimHub.Logging.Current.Error("Can't stop existing TrainSimulator telemetry plugin : " + ex.ToString());
                }
            }
        }

        [NotAvailable]
        protected override double? GD_AccelerationSway()
        {
            return default;
        }

        [NotAvailable]
        protected override double? GD_AccelerationHeave()
        {
            return default;
        }

        [NotAvailable]
        protected override double? GD_AccelerationSurge()
        {
            return default;
        }

        protected override double GD_SpeedKmh()
        {
            // Prefers the km/h field. When it is exactly 0 the mph field is converted instead, for
            // example 50 mph × 1.609344 = 80.47 km/h. When both fields are 0 the result is 0.
            if (NewData.Raw.SpeedometerKPH != 0)
                return NewData.Raw.SpeedometerKPH;
            return NewData.Raw.SpeedometerMPH * 1.609344;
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
                // Only the process started by this instance is killed. When the start failed, the
                // null-conditional skips the call.
                TelemetryApp?.Kill();
            }
            catch (Exception ex)
            {
                SimHub.Logging.Current.Error("Can't stop TrainSimulator telemetry plugin : " + ex.ToString());
            }
            datareader?.Dispose();
        }

        protected override GameReaderCommon.Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new GameReaderCommon.Feedback.FeedbackCapabilities
            {
                Brake = true,
                Gear = false,
                RPM = true,
                Speed = true,
                LocalVelocity = false,
            };
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.FuelLevel_max;
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.FuelLevel;
        }

        /// <summary>
        /// Orientation is not supplied, so pitch, roll and yaw are always 0.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            return 0d;
        }

        protected override double GD_OrientationRoll()
        {
            return 0d;
        }

        protected override double GD_OrientationYaw()
        {
            return 0d;
        }

        public override TrainSimulatorTelemetry GetDataSample()
        {
            // Lookup order is the cached set, then the saved file, then an empty set.
            Keys = Keys ?? $"PluginsData\\{GameName()}\\TelemetryKeys.json".FromJsonFile<HashSet<string>>() ?? new HashSet<string>();
            if (Keys.Count == 0)
            {
                // For an empty set, the default telemetry object is round-tripped through JSON, so
                // its serialized property names become the initial keys.
                foreach (var kvp in JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(new TrainSimulatorTelemetry())))
                {
                    Keys.Add(kvp.Key);
                }
            }
            // The sample maps every known key to null, which gives the consumer the full list of
            // field names.
            var res = new TrainSimulatorTelemetry();
            foreach (var key in Keys)
            {
                res.TelemeryEntries.Add(key, null);
            }
            return res;
        }

        public override bool IsGameInRace()
        {
            return true;
        }

        protected override TrainSimulatorTelemetry GetNewRawData()
        {
            var changed = false;
            // Field names in the latest packet that are not yet in Keys are added. Names already
            // present leave changed false.
            foreach (var key in datareader.LatestData.TelemeryEntries.Keys)
            {
                if (!Keys.Contains(key))
                {
                    Keys.Add(key);
                    changed = true;
                }
            }
            if (changed)
            {
                // Only when a new name appeared is the file rewritten and a new sample raised, so
                // the field list grows as the bridge reports more fields.
                Keys.ToJsonFile($"PluginsData\\{GameName()}\\TelemetryKeys.json", false);
                RaiseDataSampleChanged(GetDataSample());
            }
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
            // The game counts as running only while the latest packet has a loco engine name. No
            // data yet also reads as not running.
            return datareader.LatestData?.LocoEngineName != null;
        }

        protected override void PreParseData()
        {
        }
    }
}
