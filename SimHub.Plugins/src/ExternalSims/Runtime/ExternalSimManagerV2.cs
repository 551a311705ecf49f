/*
 * Maps standard fields from an external sim's raw telemetry onto the lap, sector and
 * force-feedback values the base manager exposes. Each GD_ getter reads one standard field from
 * NewData.Raw, converting a seconds value to a TimeSpan. The all-time best and sector times use
 * the nullable variant. The DynamicSupport attribute on each getter names the field it reads.
 * GD_FeedbackData first takes the base class's feedback object and then overwrites its per-wheel
 * slip and kerb arrays, so these values replace whatever the base produced.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.ExternalSims.Fields.StandardFields;
using SimHub.Plugins.ExternalSims.Telemetry;
using System;

namespace SimHub.Plugins.ExternalSims.Runtime
{
    public class ExternalSimManagerV2 : ExternalSimManager
    {
        public ExternalSimManagerV2(ExternalSimManifest manifest) : base(manifest)
        {
        }

        [DynamicSupport(StandardFieldType.AllTimeBestLapTimeSeconds)]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return NewData.Raw.GetNullableTimeSpanFromSeconds(StandardFieldType.AllTimeBestLapTimeSeconds);
        }

        [DynamicSupport(StandardFieldType.BestLapTimeSeconds)]
        protected override TimeSpan GD_BestLapTime()
        {
            return NewData.Raw.GetTimeSpanFromSeconds(StandardFieldType.BestLapTimeSeconds);
        }

        [DynamicSupport(StandardFieldType.CurrentLapTime)]
        protected override TimeSpan GD_CurrentLapTime()
        {
            return NewData.Raw.GetTimeSpanFromSeconds(StandardFieldType.CurrentLapTime);
        }

        [DynamicSupport(StandardFieldType.LastLapTimeSeconds)]
        protected override TimeSpan GD_LastLapTime()
        {
            return NewData.Raw.GetTimeSpanFromSeconds(StandardFieldType.LastLapTimeSeconds);
        }

        [DynamicSupport(StandardFieldType.Sector1Time)]
        protected override TimeSpan? GD_Sector1Time()
        {
            return NewData.Raw.GetNullableTimeSpanFromSeconds(StandardFieldType.Sector1Time);
        }

        [DynamicSupport(StandardFieldType.Sector2Time)]
        protected override TimeSpan? GD_Sector2Time()
        {
            return NewData.Raw.GetNullableTimeSpanFromSeconds(StandardFieldType.Sector2Time);
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // The base result is reused, so every field not set below keeps its base value; only
            // the WheelSlip and WheelsOnKerbs entries are overwritten.
            var data = base.GD_FeedbackData();

            // Wheel slots are indexed front-left, front-right, rear-left, rear-right (0 to 3),
            // matching the field each slot reads, with 0f passed as the fallback for each wheel.
            data.WheelSlip[0] = NewData.Raw.GetValueOrDefault(StandardFieldType.WheelSlipFrontLeft, 0f);
            data.WheelSlip[1] = NewData.Raw.GetValueOrDefault(StandardFieldType.WheelSlipFrontRight, 0f);
            data.WheelSlip[2] = NewData.Raw.GetValueOrDefault(StandardFieldType.WheelSlipRearLeft, 0f);
            data.WheelSlip[3] = NewData.Raw.GetValueOrDefault(StandardFieldType.WheelSlipRearRight, 0f);

            // The raw surface value is read as a ushort with 0 as fallback and cast to
            // TyreContactSurface. It is then passed with RumbleStrips to In, whose result becomes
            // that wheel's kerb flag.
            data.WheelsOnKerbs[0] = In((TyreContactSurface)NewData.Raw.GetValueOrDefault(StandardFieldType.TyreContactSurfaceFrontLeft, (ushort)0), TyreContactSurface.RumbleStrips);
            data.WheelsOnKerbs[1] = In((TyreContactSurface)NewData.Raw.GetValueOrDefault(StandardFieldType.TyreContactSurfaceFrontRight, (ushort)0), TyreContactSurface.RumbleStrips);
            data.WheelsOnKerbs[2] = In((TyreContactSurface)NewData.Raw.GetValueOrDefault(StandardFieldType.TyreContactSurfaceRearLeft, (ushort)0), TyreContactSurface.RumbleStrips);
            data.WheelsOnKerbs[3] = In((TyreContactSurface)NewData.Raw.GetValueOrDefault(StandardFieldType.TyreContactSurfaceRearRight, (ushort)0), TyreContactSurface.RumbleStrips);

            return data;
        }
    }
}
