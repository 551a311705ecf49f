/*
 * Holds containers of raw rFactor 2 data blocks, such as telemetry, scoring, rules, force feedback
 * and graphics. WrapV2 carries these blocks along with the player's scoring and telemetry entries,
 * a time interpolation value and an RF2PhysicsGuessing instance. LMUWrapV2 adds further
 * shared-memory objects. Its two player native fields are marked JsonIgnore, so Newtonsoft.Json
 * leaves them out of any serialization.
 */
using CrewChiefV4.rFactor2_V2.rFactor2Data;
using System;

namespace RfactorReader.RF2
{

    public class LMUWrapV2 : WrapV2
    {
        public RfactorReader.LMU.SharedMemoryGeneric Events;
        public RfactorReader.LMU.SharedMemoryObjectOut LMUNativeTelemetry;
        [Newtonsoft.Json.JsonIgnore]
        public RfactorReader.LMU.TelemInfoV01 PlayerNativeTelemetry;
        [Newtonsoft.Json.JsonIgnore]
        public RfactorReader.LMU.VehicleScoringInfoV01 PlayerNativeScoring;
    }

    public class WrapV2
    {
        public rF2Telemetry telemetry;
        public rF2ScoringInfo Data;
        public rF2Scoring Scoring;
        public rF2Extended extended;
        public rF2Rules rules;
        public rF2ForceFeedback forceFeedback;
        public rF2Graphics graphics;

        public rF2VehicleScoring CurrentPlayer { get; set; }
        public rF2VehicleTelemetry CurrentPlayerTelemetry { get; set; }

        /// <summary>
        /// Getter-only and created with the wrap, so each WrapV2 owns one instance whose fields are
        /// changed in place.
        /// </summary>
        public RF2PhysicsGuessing physicsGuessing { get; } = new RF2PhysicsGuessing();

        public TimeSpan TimeInterpolation { get; set; }

    }
    public class RF2PhysicsGuessing
    {
        public double ABSForceMax { get; internal set; }
        public double BrakePressureVsExpectedDeltaMax { get; internal set; }
        /// <summary>
        /// Each array is allocated at length 4 and is never resized here.
        /// </summary>
        public double[] ExpectedBrakePressureWithoutABS = new double[4];
        public double[] BrakePressureVsExpectedDelta = new double[4];
        public double[] ABSForce = new double[4];
        public double ThrottleDelta;

    }
}
