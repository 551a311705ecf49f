/*
 * Plain data class that Newtonsoft.Json fills from one telemetry JSON packet, each field bound to
 * the key named in its JsonProperty attribute. DCSReader builds one per datagram, filters WingInfo
 * and stores the received text in OriginalJson. DCSManager then reads these fields to produce
 * speed, acceleration, orientation, angular rates, ground contact and suspension feedback. Fields
 * whose key is missing from a packet keep their default: zero for numbers, null for strings,
 * objects, arrays and the dictionary.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GSIReader.DCS.Models
{
    public class DCSTelemetry
    {
        /// <summary>
        /// Not bound to any JSON key; DCSReader assigns the full decoded packet text here after
        /// deserialization.
        /// </summary>
        [DoNotExpose]
        [RawIgnore]
        public string OriginalJson;
        [JsonProperty("sideDeviation")]
        public double SideDeviation;
        [JsonProperty("selfData")]
        public SelfData SelfData;
        [JsonProperty("pilotName")]
        public string PilotName;
        [JsonProperty("accelerationUnits")]
        public AccelerationUnits AccelerationUnits;
        [JsonProperty("payloadInfo")]
        public PayloadInfo PayloadInfo;
        [JsonProperty("controlPanel_HSI")]
        public ControlPanelHsi ControlPanelHsi;
        [JsonProperty("playerPlaneId")]
        public long PlayerPlaneId;
        /// <summary>
        /// DCSManager multiplies this by 3.6 for its km/h speed, so 100 becomes 360.
        /// </summary>
        [JsonProperty("indicatedAirSpeed")]
        public double IndicatedAirSpeed;
        [JsonProperty("slipBallPosition")]
        public double SlipBallPosition;
        [JsonProperty("verticalVelocity")]
        public double VerticalVelocity;
        /// <summary>
        /// Maps flag names to booleans as sent; stays null when the packet has no such key.
        /// </summary>
        [JsonProperty("mCPState")]
        public Dictionary<string, bool> MCpState;
        /// <summary>
        /// DCSManager adds this to NoseGear and RightGear for on-ground detection, and counts a
        /// touchdown when it moves from exactly 0 to above 0.
        /// </summary>
        [JsonProperty("LeftGear")]
        public double LeftGear;
        [JsonProperty("angleOfAttack")]
        public double AngleOfAttack;
        [JsonProperty("engineInfo")]
        public EngineInfo EngineInfo;
        [JsonProperty("trueAirSpeed")]
        public double TrueAirSpeed;
        /// <summary>
        /// Reuses the AccelerationUnits shape; DCSManager passes its components through
        /// RadianToDegree, treating them as radians per second.
        /// </summary>
        [JsonProperty("angularVelocity")]
        public AccelerationUnits AngularVelocity;
        [JsonProperty("machNumber")]
        public double MachNumber;
        /// <summary>
        /// DCSReader removes entries whose ordered_task is null, so every remaining element has a
        /// task string.
        /// </summary>
        [JsonProperty("wingInfo")]
        public WingInfo[] WingInfo;
        [JsonProperty("basicAtmospherePressure")]
        public long BasicAtmospherePressure;
        [JsonProperty("drawRefuelBoom")]
        public double DrawRefuelBoom;
        [JsonProperty("shakeAmplitude")]
        public double ShakeAmplitude;
        [JsonProperty("drawSpeedBrake")]
        public double DrawSpeedBrake;
        [JsonProperty("drawFlapsPos1")]
        public double DrawFlapsPos1;
        [JsonProperty("drawFlapsPos2")]
        public double DrawFlapsPos2;
        [JsonProperty("drawGearPos")]
        public double DrawGearPos;
        [JsonProperty("RightGear")]
        public double RightGear;
        [JsonProperty("NoseGear")]
        public double NoseGear;
        [JsonProperty("wingTargets")]
        public object[] WingTargets;
        [JsonProperty("vectorVelocity")]
        public AccelerationUnits VectorVelocity;
        /// <summary>
        /// DCSManager compares this between samples; a change marks the simulation as advancing for
        /// its OnTrack flag.
        /// </summary>
        [JsonProperty("modelTime")]
        public double ModelTime;
        [JsonProperty("altitudeAboveSeaLevel")]
        public double AltitudeAboveSeaLevel;
        [JsonProperty("mechInfo")]
        public MechInfo MechInfo;
        /// <summary>
        /// DCSManager divides the difference between two samples by 1000 to get its time step for
        /// gear velocities.
        /// </summary>
        [JsonProperty("packetTime")]
        public double PacketTime;
        /// <summary>
        /// The three ADI angles are read as radians: converted with RadianToDegree for orientation
        /// and passed straight to Quaternion.CreateFromYawPitchRoll for local velocity.
        /// </summary>
        [JsonProperty("aDIPitch")]
        public double ADIPitch;
        [JsonProperty("aDIBank")]
        public double ADIBank;
        [JsonProperty("aDIYaw")]
        public double ADIYaw;
        [JsonProperty("magneticYaw")]
        public double MagneticYaw;
        [JsonProperty("glideDeviation")]
        public double GlideDeviation;
        [JsonProperty("altitudeAboveGroundLevel")]
        public double AltitudeAboveGroundLevel;
        [JsonProperty("missionStartTime")]
        public long MissionStartTime;
    }
}
