/*
 * Feeds Farming Simulator telemetry to the game-manager base by taking the latest Packet from a
 * FarmingSimulatorPipeReader and mapping a few raw fields to standard gauges. The reader starts in
 * the constructor, not in Start, and Exit stops it. Telemetry key names are kept in a JSON file
 * under PluginsData. GetDataSample loads or seeds that list. GetNewRawData adds any unseen keys
 * from incoming packets, saves the file and raises a new sample. Motion and acceleration channels
 * report nothing.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GSIReader.FarmingSimulator.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using TaltaZa;


namespace GSIReader.FarmingSimulator
{
    [GamePakInstallManager(@"_Addons\GamePlugins\FarmingSimulator19\install.pak", null, null)]
    public class FarmingSimulatorManager19Manager : FarmingSimulatorManager
    {
    }

    public abstract class FarmingSimulatorManager : SimpleGameManagerBase<Packet, FarmingSimulatorPipeReader>
    {
        /// <summary>
        /// Known telemetry key names, null until GetDataSample first runs. GetNewRawData reads it
        /// without loading it, so GetDataSample must have been called first.
        /// </summary>
        private HashSet<string> Keys;

        public FarmingSimulatorManager()
        {
            // Data collection begins as soon as the manager is constructed, before Start is
            // called.
            datareader = new FarmingSimulatorPipeReader();
            datareader.Start();
        }

        public override void Start()
        {
            base.Start();
        }

        public override void Exit()
        {
            datareader.Stop();
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities
            {
                Speed = true,
                RPM = true,
                LocalVelocity = false
            };
        }

        protected override string GD_Gear()
        {
            // Reverse is checked before the in-vehicle test, so a reversing flag wins even outside
            // a vehicle. Every other driving state reports gear "1", since no gear number is read.
            if (NewData.Raw.isReverseDriving)
            {
                return "R";
            }

            if (!NewData.Raw.IsInVehicle)
            {
                return "N";
            }

            return "1";
        }

        protected override double GD_SpeedKmh()
        {
            return NewData.Raw.Speed;
        }

        protected override double GD_Rpms()
        {
            // A stopped motor reports 0 whatever Rpm holds.
            if (!NewData.Raw.IsMotorStarted)
            {
                return 0;
            }

            return NewData.Raw.Rpm;
        }

        protected override double GD_MaxRpm()
        {
            // Outside a vehicle a fixed 2000 replaces the packet's MaxRpm.
            if (!NewData.Raw.IsInVehicle)
            {
                return 2000d;
            }

            return NewData.Raw.MaxRpm;
        }

        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.MotorTemperature;
        }

        [NotAvailable]
        protected override double GD_OrientationPitch()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_OrientationRoll()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_OrientationYaw()
        {
            return 0;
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

        public override int GD_TurnIndicatorLeft()
        {
            return NewData.Raw.leftTurnIndicator ? 1 : 0;
        }

        public override int GD_TurnIndicatorRight()
        {
            return NewData.Raw.rightTurnIndicator ? 1 : 0;
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.FuelLevel;
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.FuelCapacity;
        }

        public override Packet GetDataSample()
        {
            // Keys is loaded once: after the first call it is non-null and the file is not read
            // again. A null result from the file read falls back to an empty set.
            Keys = Keys ?? JsonExtensions.FromJsonFile<HashSet<string>>($@"PluginsData\{GameName()}\TelemetryKeys.json") ??
                 new HashSet<string>();

            if (Keys.Count == 0)
            {
                // Seeds the set from the top-level JSON member names of a default PacketBase, got
                // by serializing it and reading it back as a dictionary.
                foreach (KeyValuePair<string, object> keyValuePair in JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(new PacketBase())))
                {
                    Keys.Add(keyValuePair.Key);
                }
            }

            Packet packet = new Packet();
            // Every known key gets a null entry, so the sample lists all channels without values.
            foreach (var key in Keys)
            {
                packet.Telemetry.Add(key, null);
            }
            return packet;
        }

        public override bool IsGameInRace()
        {
            return true;
        }

        protected override Packet GetNewRawData()
        {
            bool reSave = false;
            // Example: Keys holds {A, B} and the packet carries {A, C}. C is added, the file is
            // rewritten and a new sample with A, B and C is raised.
            foreach (var key in datareader.LastData.Telemetry.Keys)
            {
                if (!Keys.Contains(key))
                {
                    Keys.Add(key);
                    reSave = true;
                }
            }

            if (reSave)
            {
                Keys.ToJsonFile($@"PluginsData\{GameName()}\TelemetryKeys.json", false);
                RaiseDataSampleChanged(GetDataSample());
            }

            return datareader.LastData;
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
            // Running means a packet arrived less than 5 seconds ago. For example, 4.9 s gives
            // true and 5.0 s gives false.
            return (DateTime.Now - datareader.LastDataReceived).TotalSeconds < 5;
        }

        protected override void PreParseData()
        {

        }
    }


    [GamePakInstallManager(@"_Addons\GamePlugins\FarmingSimulator22\install.pak", null, null)]
    public class FarmingSimulatorManager22Manager : FarmingSimulatorManager25Manager
    {

    }

}
