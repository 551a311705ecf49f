/*
 * Holds one snapshot of train telemetry in two independent forms: a string-keyed dictionary of
 * arbitrary values and a long set of typed properties. GetValues turns each dictionary key into an
 * ExposableObject whose getter looks the key up again on the object passed in. The set of keys is
 * therefore fixed when enumeration runs, while the values are read at access time. Each double
 * channel comes as a triple of value, _min and _max, and the last three members are strings.
 * Nothing in the class links the dictionary to the properties or keeps any triple consistent.
 */
using System.Collections.Generic;
using TaltaZa.Extensions;
using GameReaderCommon;

namespace GSIReader.TrainSimulator
{
    public class TrainSimulatorTelemetry : IExposable
    {
        /// <summary>
        /// Lazily yields one ExposableObject per key in TelemeryEntries; the body runs only as the
        /// caller enumerates, and an empty dictionary yields nothing. Adding or removing keys while
        /// this enumeration is in progress makes the Dictionary enumerator throw
        /// InvalidOperationException, so entries should be filled before the values are listed.
        /// </summary>
        public IEnumerable<ExposableObject> GetValues()
        {
            foreach (var kvp in TelemeryEntries)
            {
                // Each lambda captures this per-iteration local, so the getter made for a key "A"
                // keeps reading "A" whatever keys follow it.
                string localKey = kvp.Key;
                // The getter ignores this instance and casts its argument, so it reads the
                // dictionary of whichever object is handed in at read time. That argument must be
                // a TrainSimulatorTelemetry, because as yields null otherwise and the member
                // access then throws NullReferenceException. A key removed after enumeration reads
                // as null rather than throwing.
                yield return new ExposableObject(localKey, (o) => (o as TrainSimulatorTelemetry).TelemeryEntries.GetValueOrDefault(localKey, null));
            }
            yield break;
        }

        /// <summary>
        /// DoNotExpose keeps the dictionary from being exposed directly, so its contents reach
        /// consumers through GetValues. It starts empty. If a caller swaps in a new dictionary
        /// through the public setter, existing getters read the new one, because they go through
        /// the property on each read.
        /// </summary>
        [DoNotExpose]
        public Dictionary<string, object> TelemeryEntries { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// FrameTimeStamp is the only long and the only numeric member without _min and _max
        /// companions. Nothing in this class sets it or compares it, so any ordering of frames is
        /// left to the code that fills it.
        /// </summary>
        public long FrameTimeStamp
        {
            get;
            set;
        }

        /// <summary>
        /// From here on, each double channel is a triple: the value, then Name_min and Name_max.
        /// All three are independent auto-properties that start at 0, so a triple nobody has
        /// written reads 0, 0, 0 and cannot be told apart from a channel that really reports zero.
        /// </summary>
        public double Active
        {
            get;
            set;
        }

        /// <summary>
        /// Nothing checks that Active_min is below Active_max or that Active lies between them, and
        /// NaN or infinities are stored as given.
        /// </summary>
        public double Active_min
        {
            get;
            set;
        }

        /// <summary>
        /// No position within the range is computed here. If one is needed, it is (Active -
        /// Active_min) / (Active_max - Active_min): 3 with bounds 0 and 4 gives 0.75, while equal
        /// bounds such as 2 and 2 divide by zero and give NaN or infinity in double arithmetic.
        /// </summary>
        public double Active_max
        {
            get;
            set;
        }

        /// <summary>
        /// Writing a property does not add or update a key in TelemeryEntries, so values set only
        /// on the properties never appear among the objects GetValues yields. Likewise, values held
        /// only in the dictionary never reach the properties.
        /// </summary>
        public double TractiveEffort
        {
            get;
            set;
        }

        public double TractiveEffort_min
        {
            get;
            set;
        }

        public double TractiveEffort_max
        {
            get;
            set;
        }

        public double RPM
        {
            get;
            set;
        }

        public double RPM_min
        {
            get;
            set;
        }

        public double RPM_max
        {
            get;
            set;
        }

        public double RPMDelta
        {
            get;
            set;
        }

        public double RPMDelta_min
        {
            get;
            set;
        }

        public double RPMDelta_max
        {
            get;
            set;
        }

        /// <summary>
        /// Every numeric channel is held as double, including any a caller treats as a state or
        /// count. Exact comparisons work for whole numbers written exactly, such as 2.0 == 2, but
        /// fail for values produced by arithmetic, such as 0.1 + 0.2 == 0.3, which is false.
        /// </summary>
        public double CompressorState
        {
            get;
            set;
        }

        public double CompressorState_min
        {
            get;
            set;
        }

        public double CompressorState_max
        {
            get;
            set;
        }

        public double Wheelslip
        {
            get;
            set;
        }

        public double Wheelslip_min
        {
            get;
            set;
        }

        public double Wheelslip_max
        {
            get;
            set;
        }

        public double Headlights
        {
            get;
            set;
        }

        public double Headlights_min
        {
            get;
            set;
        }

        public double Headlights_max
        {
            get;
            set;
        }

        public double AuxReservoirPressure
        {
            get;
            set;
        }

        public double AuxReservoirPressure_min
        {
            get;
            set;
        }

        public double AuxReservoirPressure_max
        {
            get;
            set;
        }

        /// <summary>
        /// Names ending in Displayed or Advanced are separate properties, not views of one value;
        /// no setter here copies or converts between them.
        /// </summary>
        public double MainReservoirPressurePSIDisplayed
        {
            get;
            set;
        }

        public double MainReservoirPressurePSIDisplayed_min
        {
            get;
            set;
        }

        public double MainReservoirPressurePSIDisplayed_max
        {
            get;
            set;
        }

        public double EqReservoirPressurePSIAdvanced
        {
            get;
            set;
        }

        public double EqReservoirPressurePSIAdvanced_min
        {
            get;
            set;
        }

        public double EqReservoirPressurePSIAdvanced_max
        {
            get;
            set;
        }

        public double BrakePipePressureTailEnd
        {
            get;
            set;
        }

        public double BrakePipePressureTailEnd_min
        {
            get;
            set;
        }

        public double BrakePipePressureTailEnd_max
        {
            get;
            set;
        }

        /// <summary>
        /// AirBrakePipePressurePSIDisplayed and AirBrakePipePressurePSI further down are stored
        /// apart, so updating one leaves the other at its previous value, or at 0 if it was never
        /// set.
        /// </summary>
        public double AirBrakePipePressurePSIDisplayed
        {
            get;
            set;
        }

        public double AirBrakePipePressurePSIDisplayed_min
        {
            get;
            set;
        }

        public double AirBrakePipePressurePSIDisplayed_max
        {
            get;
            set;
        }

        public double TrainBrakeCylinderPressurePSI
        {
            get;
            set;
        }

        public double TrainBrakeCylinderPressurePSI_min
        {
            get;
            set;
        }

        public double TrainBrakeCylinderPressurePSI_max
        {
            get;
            set;
        }

        public double DisableBrakeNotches
        {
            get;
            set;
        }

        public double DisableBrakeNotches_min
        {
            get;
            set;
        }

        public double DisableBrakeNotches_max
        {
            get;
            set;
        }

        public double Ammeter
        {
            get;
            set;
        }

        public double Ammeter_min
        {
            get;
            set;
        }

        public double Ammeter_max
        {
            get;
            set;
        }

        public double EngineStop
        {
            get;
            set;
        }

        public double EngineStop_min
        {
            get;
            set;
        }

        public double EngineStop_max
        {
            get;
            set;
        }

        public double EngineStart
        {
            get;
            set;
        }

        public double EngineStart_min
        {
            get;
            set;
        }

        public double EngineStart_max
        {
            get;
            set;
        }

        public double AirBrakePipePressurePSI
        {
            get;
            set;
        }

        public double AirBrakePipePressurePSI_min
        {
            get;
            set;
        }

        public double AirBrakePipePressurePSI_max
        {
            get;
            set;
        }

        /// <summary>
        /// LocoBrakeCylinderPressurePSI, its Displayed form and its Advanced form are three
        /// separate triples, nine doubles in all. Code that fills one of them must fill the others
        /// itself if they are meant to agree.
        /// </summary>
        public double LocoBrakeCylinderPressurePSI
        {
            get;
            set;
        }

        public double LocoBrakeCylinderPressurePSI_min
        {
            get;
            set;
        }

        public double LocoBrakeCylinderPressurePSI_max
        {
            get;
            set;
        }

        public double LocoBrakeCylinderPressurePSIDisplayed
        {
            get;
            set;
        }

        public double LocoBrakeCylinderPressurePSIDisplayed_min
        {
            get;
            set;
        }

        public double LocoBrakeCylinderPressurePSIDisplayed_max
        {
            get;
            set;
        }

        public double LocoBrakeCylinderPressurePSIAdvanced
        {
            get;
            set;
        }

        public double LocoBrakeCylinderPressurePSIAdvanced_min
        {
            get;
            set;
        }

        public double LocoBrakeCylinderPressurePSIAdvanced_max
        {
            get;
            set;
        }

        public double Horn
        {
            get;
            set;
        }

        public double Horn_min
        {
            get;
            set;
        }

        public double Horn_max
        {
            get;
            set;
        }

        public double Regulator
        {
            get;
            set;
        }

        public double Regulator_min
        {
            get;
            set;
        }

        public double Regulator_max
        {
            get;
            set;
        }

        public double Reverser
        {
            get;
            set;
        }

        public double Reverser_min
        {
            get;
            set;
        }

        public double Reverser_max
        {
            get;
            set;
        }

        public double SimpleChangeDirection
        {
            get;
            set;
        }

        public double SimpleChangeDirection_min
        {
            get;
            set;
        }

        public double SimpleChangeDirection_max
        {
            get;
            set;
        }

        public double SimpleThrottle
        {
            get;
            set;
        }

        public double SimpleThrottle_min
        {
            get;
            set;
        }

        public double SimpleThrottle_max
        {
            get;
            set;
        }

        /// <summary>
        /// EngineBrakeControl, EngineBrakeHandle and EngineBrakeSound are three independent
        /// triples, as are TrainBrakeControl and TrainBrakeSound further down; the class keeps no
        /// link between like-named members.
        /// </summary>
        public double EngineBrakeControl
        {
            get;
            set;
        }

        public double EngineBrakeControl_min
        {
            get;
            set;
        }

        public double EngineBrakeControl_max
        {
            get;
            set;
        }

        public double EngineBrakeHandle
        {
            get;
            set;
        }

        public double EngineBrakeHandle_min
        {
            get;
            set;
        }

        public double EngineBrakeHandle_max
        {
            get;
            set;
        }

        public double EngineBrakeSound
        {
            get;
            set;
        }

        public double EngineBrakeSound_min
        {
            get;
            set;
        }

        public double EngineBrakeSound_max
        {
            get;
            set;
        }

        public double TrainBrakeControl
        {
            get;
            set;
        }

        public double TrainBrakeControl_min
        {
            get;
            set;
        }

        public double TrainBrakeControl_max
        {
            get;
            set;
        }

        public double VirtualBrake
        {
            get;
            set;
        }

        public double VirtualBrake_min
        {
            get;
            set;
        }

        public double VirtualBrake_max
        {
            get;
            set;
        }

        public double VirtualThrottle
        {
            get;
            set;
        }

        public double VirtualThrottle_min
        {
            get;
            set;
        }

        public double VirtualThrottle_max
        {
            get;
            set;
        }

        public double DynamicBrake
        {
            get;
            set;
        }

        public double DynamicBrake_min
        {
            get;
            set;
        }

        public double DynamicBrake_max
        {
            get;
            set;
        }

        /// <summary>
        /// SpeedometerKPH and SpeedometerMPH are set separately and are never converted into each
        /// other here. If only one is written, the other keeps its old value, so a caller needing
        /// both must set both, for example 100 and about 62.14 (100 / 1.609344).
        /// </summary>
        public double SpeedometerKPH
        {
            get;
            set;
        }

        public double SpeedometerKPH_min
        {
            get;
            set;
        }

        public double SpeedometerKPH_max
        {
            get;
            set;
        }

        public double SpeedometerMPH
        {
            get;
            set;
        }

        public double SpeedometerMPH_min
        {
            get;
            set;
        }

        public double SpeedometerMPH_max
        {
            get;
            set;
        }

        public double Wipers
        {
            get;
            set;
        }

        public double Wipers_min
        {
            get;
            set;
        }

        public double Wipers_max
        {
            get;
            set;
        }

        public double EmergencyBrake
        {
            get;
            set;
        }

        public double EmergencyBrake_min
        {
            get;
            set;
        }

        public double EmergencyBrake_max
        {
            get;
            set;
        }

        public double Startup
        {
            get;
            set;
        }

        public double Startup_min
        {
            get;
            set;
        }

        public double Startup_max
        {
            get;
            set;
        }

        public double HandBrake
        {
            get;
            set;
        }

        public double HandBrake_min
        {
            get;
            set;
        }

        public double HandBrake_max
        {
            get;
            set;
        }

        public double Sander
        {
            get;
            set;
        }

        public double Sander_min
        {
            get;
            set;
        }

        public double Sander_max
        {
            get;
            set;
        }

        public double Bell
        {
            get;
            set;
        }

        public double Bell_min
        {
            get;
            set;
        }

        public double Bell_max
        {
            get;
            set;
        }

        public double CabLight
        {
            get;
            set;
        }

        public double CabLight_min
        {
            get;
            set;
        }

        public double CabLight_max
        {
            get;
            set;
        }

        public double DitchLights
        {
            get;
            set;
        }

        public double DitchLights_min
        {
            get;
            set;
        }

        public double DitchLights_max
        {
            get;
            set;
        }

        public double StepsLight
        {
            get;
            set;
        }

        public double StepsLight_min
        {
            get;
            set;
        }

        public double StepsLight_max
        {
            get;
            set;
        }

        public double NumberLights
        {
            get;
            set;
        }

        public double NumberLights_min
        {
            get;
            set;
        }

        public double NumberLights_max
        {
            get;
            set;
        }

        public double GaugeLights
        {
            get;
            set;
        }

        public double GaugeLights_min
        {
            get;
            set;
        }

        public double GaugeLights_max
        {
            get;
            set;
        }

        /// <summary>
        /// door_front and door_back keep their lowercase underscore names. Because door_front
        /// already contains an underscore, splitting a name such as door_front_min into base and
        /// bound must cut at the last underscore, giving door_front and min, not at the first.
        /// </summary>
        public double door_front
        {
            get;
            set;
        }

        public double door_front_min
        {
            get;
            set;
        }

        public double door_front_max
        {
            get;
            set;
        }

        public double door_back
        {
            get;
            set;
        }

        public double door_back_min
        {
            get;
            set;
        }

        public double door_back_max
        {
            get;
            set;
        }

        /// <summary>
        /// WindowLeft, WindowRight and their Ext forms are four separate triples, and DoorFrontExt
        /// and DoorRearExt further down likewise stand apart from door_front and door_back.
        /// </summary>
        public double WindowLeft
        {
            get;
            set;
        }

        public double WindowLeft_min
        {
            get;
            set;
        }

        public double WindowLeft_max
        {
            get;
            set;
        }

        public double WindowRight
        {
            get;
            set;
        }

        public double WindowRight_min
        {
            get;
            set;
        }

        public double WindowRight_max
        {
            get;
            set;
        }

        public double WindowRightExt
        {
            get;
            set;
        }

        public double WindowRightExt_min
        {
            get;
            set;
        }

        public double WindowRightExt_max
        {
            get;
            set;
        }

        public double WindowLeftExt
        {
            get;
            set;
        }

        public double WindowLeftExt_min
        {
            get;
            set;
        }

        public double WindowLeftExt_max
        {
            get;
            set;
        }

        public double DoorFrontExt
        {
            get;
            set;
        }

        public double DoorFrontExt_min
        {
            get;
            set;
        }

        public double DoorFrontExt_max
        {
            get;
            set;
        }

        public double DoorRearExt
        {
            get;
            set;
        }

        public double DoorRearExt_min
        {
            get;
            set;
        }

        public double DoorRearExt_max
        {
            get;
            set;
        }

        public double PCSstate
        {
            get;
            set;
        }

        public double PCSstate_min
        {
            get;
            set;
        }

        public double PCSstate_max
        {
            get;
            set;
        }

        public double BrakeDifficulty
        {
            get;
            set;
        }

        public double BrakeDifficulty_min
        {
            get;
            set;
        }

        public double BrakeDifficulty_max
        {
            get;
            set;
        }

        public double DrivingMode
        {
            get;
            set;
        }

        public double DrivingMode_min
        {
            get;
            set;
        }

        public double DrivingMode_max
        {
            get;
            set;
        }

        public double TrainBrakeSound
        {
            get;
            set;
        }

        public double TrainBrakeSound_min
        {
            get;
            set;
        }

        public double TrainBrakeSound_max
        {
            get;
            set;
        }

        public double SunVisors
        {
            get;
            set;
        }

        public double SunVisors_min
        {
            get;
            set;
        }

        public double SunVisors_max
        {
            get;
            set;
        }

        public double ExteriorSounds
        {
            get;
            set;
        }

        public double ExteriorSounds_min
        {
            get;
            set;
        }

        public double ExteriorSounds_max
        {
            get;
            set;
        }

        /// <summary>
        /// TrainLatitude and TrainLongitude are plain doubles with their own _min and _max. Nothing
        /// here checks their ranges or pairs them, so a position should take both from the same
        /// update.
        /// </summary>
        public double TrainLatitude
        {
            get;
            set;
        }

        public double TrainLatitude_min
        {
            get;
            set;
        }

        public double TrainLatitude_max
        {
            get;
            set;
        }

        public double TrainLongitude
        {
            get;
            set;
        }

        public double TrainLongitude_min
        {
            get;
            set;
        }

        public double TrainLongitude_max
        {
            get;
            set;
        }

        public double FuelLevel
        {
            get;
            set;
        }

        public double FuelLevel_min
        {
            get;
            set;
        }

        public double FuelLevel_max
        {
            get;
            set;
        }

        /// <summary>
        /// IsInTunnel is a double like the rest, not a bool, so any test of it is a numeric
        /// comparison against a chosen value.
        /// </summary>
        public double IsInTunnel
        {
            get;
            set;
        }

        public double IsInTunnel_min
        {
            get;
            set;
        }

        public double IsInTunnel_max
        {
            get;
            set;
        }

        /// <summary>
        /// Gradient and Heading are stored exactly as written; nothing wraps, rounds or rescales
        /// them.
        /// </summary>
        public double Gradient
        {
            get;
            set;
        }

        public double Gradient_min
        {
            get;
            set;
        }

        public double Gradient_max
        {
            get;
            set;
        }

        public double Heading
        {
            get;
            set;
        }

        public double Heading_min
        {
            get;
            set;
        }

        public double Heading_max
        {
            get;
            set;
        }

        /// <summary>
        /// Timeofdayhours, Timeofdayminutes and Timeofdaysecond are three separate doubles, and
        /// nothing here joins them into one time. A caller should read all three from the same
        /// update: hours read after a change from 10:59 to 11:00, paired with minutes read before
        /// it, give 11:59.
        /// </summary>
        public double Timeofdayhours
        {
            get;
            set;
        }

        public double Timeofdayhours_min
        {
            get;
            set;
        }

        public double Timeofdayhours_max
        {
            get;
            set;
        }

        public double Timeofdayminutes
        {
            get;
            set;
        }

        public double Timeofdayminutes_min
        {
            get;
            set;
        }

        public double Timeofdayminutes_max
        {
            get;
            set;
        }

        public double Timeofdaysecond
        {
            get;
            set;
        }

        public double Timeofdaysecond_min
        {
            get;
            set;
        }

        public double Timeofdaysecond_max
        {
            get;
            set;
        }

        /// <summary>
        /// The last three members are strings with no _min or _max. They start as null, not empty,
        /// so readers must handle null until the strings are set; like the doubles, they are not
        /// reflected in TelemeryEntries.
        /// </summary>
        public string LocoProvider
        {
            get;
            set;
        }

        public string LocoEngineName
        {
            get;
            set;
        }

        public string LocoProduct
        {
            get;
            set;
        }
    }

}
