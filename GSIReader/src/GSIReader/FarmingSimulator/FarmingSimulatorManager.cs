/*
 * Maps Farming Simulator telemetry packets from a FarmingSimulatorPipeReader onto the game
 * manager's data getters. The constructor creates and starts the reader, and Exit stops it. Each
 * GD_ getter reads NewData.Raw and returns a fixed value where a field is not provided.
 * GetDataSample builds a Packet whose Telemetry dictionary has one null entry per known key.
 * GetNewRawData adds keys newly seen in the reader's last data, saves them and raises a sample
 * change. GetDataSample must run before GetNewRawData, since only GetDataSample initializes Keys.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using TaltaZa;

namespace GSIReader.FarmingSimulator;
public abstract class FarmingSimulatorManager : SimpleGameManagerBase<Packet, FarmingSimulatorPipeReader>
{
    /// <summary>
    /// Names of telemetry keys. Loaded on first use in GetDataSample, grown in GetNewRawData and
    /// written back to TelemetryKeys.json.
    /// </summary>
    HashSet<string> Keys;
    public FarmingSimulatorManager() : base()
    {
        // The reader starts here in the constructor, so data arrives before Start is called.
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


    protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual) => new Feedback.FeedbackCapabilities()
    {
        Speed = true,
        RPM = true,
        LocalVelocity = false
    };

    protected override string GD_Gear()
    {
        // Reverse is checked first, so it wins even when not in a vehicle. Any forward state
        // reports "1", because no gear number is read.
        if (NewData.Raw.isReverseDriving)
        {
            return "R";
        }
        else if (!NewData.Raw.IsInVehicle)
        {
            return "N";
        }
        else
        {
            return "1";
        }
    }

    protected override double GD_SpeedKmh() => NewData.Raw.Speed;
    /// <summary>
    /// Reports 0 RPM while the motor is off, whatever Rpm holds.
    /// </summary>
    protected override double GD_Rpms() => NewData.Raw.IsMotorStarted ? NewData.Raw.Rpm : 0;
    /// <summary>
    /// Falls back to 2000 outside a vehicle, so the RPM range stays nonzero.
    /// </summary>
    protected override double GD_MaxRpm() => NewData.Raw.IsInVehicle ? NewData.Raw.MaxRpm : 2000;

    protected override double GD_WaterTemperature() => NewData.Raw.MotorTemperature;

    [NotAvailableAttribute]
    protected override double GD_OrientationPitch() => 0;

    [NotAvailableAttribute]
    protected override double GD_OrientationRoll() => 0;

    [NotAvailableAttribute]
    protected override double GD_OrientationYaw() => 0;

    [NotAvailableAttribute]
    protected override double? GD_AccelerationSway() => null;

    [NotAvailableAttribute]
    protected override double? GD_AccelerationHeave() => null;

    [NotAvailableAttribute]
    protected override double? GD_AccelerationSurge() => null;

    public override int GD_TurnIndicatorLeft() => NewData.Raw.leftTurnIndicator ? 1 : 0;

    public override int GD_TurnIndicatorRight() => NewData.Raw.rightTurnIndicator ? 1 : 0;

    protected override double GD_Fuel() => NewData.Raw.FuelLevel;

    protected override double GD_MaxFuel() => NewData.Raw.FuelCapacity;

    public override Packet GetDataSample()
    {
        // The set already in memory is used first, then the saved file, then an empty set.
        Keys = Keys ?? TaltaZa.JsonExtensions.FromJsonFile<HashSet<string>>("PluginsData\\" + GameName() + @"\TelemetryKeys.json") ?? new HashSet<string>();
        // With no known keys, the top-level JSON property names of a default PacketBase become the
        // key list.
        if (Keys.Count == 0)
        {
            var tmpObject = new PacketBase();
            var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(tmpObject);
            var deserialized = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonString);
            foreach (var key in deserialized)
            {
                Keys.Add(key.Key);
            }
        }
        var returnPacket = new Packet();
        foreach (var key in Keys)
        {
            // Values stay null; the sample only advertises which keys exist.
            returnPacket.Telemetry.Add(key, null);
        }
        return returnPacket;

    }

    /// <summary>
    /// Always true, so the game counts as in race whenever it is running.
    /// </summary>
    public override bool IsGameInRace() => true;

    protected override Packet GetNewRawData()
    {
        bool changed = false;
        foreach (var key in datareader.LastData.Telemetry.Keys)
        {
            // Only keys not seen before mark the set as changed; repeated keys are ignored.
            if (!Keys.Contains(key))
            {
                Keys.Add(key);
                changed = true;
            }
        }
        if (changed)
        {
            // The grown set is saved first, and then a rebuilt sample is raised, so listeners see
            // every key including the new ones.
            TaltaZa.JsonExtensions.ToJsonFile(Keys, $"PluginsData\\{GameName()}\\TelemetryKeys.json", false);
            RaiseDataSampleChanged(GetDataSample());
        }
        return datareader.LastData;
    }

    protected override bool IsGameInMenus() => false;

    protected override bool IsGamePaused() => false;

    /// <summary>
    /// Running means data arrived less than 5 seconds ago: data 4.9 s old counts as running, data
    /// 5.0 s old does not.
    /// </summary>
    protected override bool IsGameRunning() => (DateTime.Now - datareader.LastDataReceived).TotalSeconds < 5;

    protected override void PreParseData()
    {

    }
}
