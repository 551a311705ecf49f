/*
 * Extends the V2 manager so that feedback capabilities follow from which standard fields the
 * manifest declares, and adds wheel-lock values and a default max speed to the feedback data.
 * GD_GetFeedbackCapabilities starts from the base capabilities and overwrites the speed, RPM,
 * gear, slip, lock and flight-ground flags. GD_FeedbackData builds on V2's slip and kerb data.
 */
using System.Collections.Generic;
using GameReaderCommon.Feedback;
using SimHub.Plugins.ExternalSims.Fields.StandardFields;

namespace SimHub.Plugins.ExternalSims.Runtime
{
    public class ExternalSimManagerV3 : ExternalSimManagerV2
    {
        public ExternalSimManagerV3(ExternalSimManifest manifest) : base(manifest)
        {
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            var capabilities = base.GD_GetFeedbackCapabilities(contextual);

            // Slip and lock count as available when the manifest has any one of the four wheel
            // fields; a wheel without its field is read with the 0f fallback in GD_FeedbackData.
            var hasWheelSlip = Manifest.HasAnyField(
                StandardFieldType.WheelSlipFrontLeft,
                StandardFieldType.WheelSlipFrontRight,
                StandardFieldType.WheelSlipRearLeft,
                StandardFieldType.WheelSlipRearRight);

            var hasWheelLock = Manifest.HasAnyField(
                StandardFieldType.WheelLockFrontLeft,
                StandardFieldType.WheelLockFrontRight,
                StandardFieldType.WheelLockRearLeft,
                StandardFieldType.WheelLockRearRight);

            capabilities.Speed = Manifest.HasField(StandardFieldType.SpeedKmh);
            // RPM needs both current and max RPM, while speed and gear each need a single field.
            capabilities.RPM = Manifest.HasAllFields(StandardFieldType.EngineRpm, StandardFieldType.EngineMaxRpm);
            capabilities.Gear = Manifest.HasField(StandardFieldType.Gear);
            capabilities.WheelsSlip = hasWheelSlip;
            capabilities.WheelsSlipDirectMode = hasWheelSlip;
            capabilities.WheelsLockDirectMode = hasWheelLock;
            capabilities.FlightIsOnGround = Manifest.HasField(StandardFieldType.FlightIsOnGround);

            return capabilities;
        }

        protected override FeedbackData GD_FeedbackData()
        {
            var data = base.GD_FeedbackData();

            // Taken from the manifest's telemetry behaviour rather than from live telemetry.
            data.DefaultMaxSpeed = Manifest.TelemetryBehaviour.DefaultMaxSpeed;

            // Same front-left, front-right, rear-left, rear-right slot order as the V2 slip array.
            data.WheelLock[0] = NewData.Raw.GetValueOrDefault(StandardFieldType.WheelLockFrontLeft, 0f);
            data.WheelLock[1] = NewData.Raw.GetValueOrDefault(StandardFieldType.WheelLockFrontRight, 0f);
            data.WheelLock[2] = NewData.Raw.GetValueOrDefault(StandardFieldType.WheelLockRearLeft, 0f);
            data.WheelLock[3] = NewData.Raw.GetValueOrDefault(StandardFieldType.WheelLockRearRight, 0f);

            return data;
        }
    }
}
