/*
 * Shared base for the wind fan geometries. Each subclass declares which wind input axes and fan
 * outputs it uses and writes them in Update. The base fixes each wind input's range at 0 to 100
 * percent and passes the state through Premix unchanged. NormalizeWind turns a percent input and a
 * fan's MaxPercent setting into the signed value written to the output. The settings view is built
 * here, bound to the concrete axis.
 */
namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Wind
{
    using Contracts;
    using Core;
    using Models;
    using Outputs.ActuatorOrdering;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using TaltaZa.Extensions;

    public abstract class WindAxisBase : MotionGeometryItemBase<WindAxisSettings>, IMotionExtraAxis
    {
        public override bool IsPrimaryGeometry => false;
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/Wind.png";

        public override string SettingsResume => "";
        public virtual string VariantName => null;

        public override string Name => "Wind";

        public override Control SettingsControl => new WindAxisUI
        {
            WindAxisBase = this
        };

        public abstract override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true);
        public abstract override IEnumerable<ActuatorRole> GetOutputAxis();

        public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
        {
            // The three wind percent axes share the 0 to 100 range defined here and in
            // GetMotionAxisMinValue; any other axis gets null for both.
            switch (motionAxis)
            {
                case MotionAxis.ExtraWindLeftPercent:
                case MotionAxis.ExtraWindRightPercent:
                case MotionAxis.ExtraWindCenterPercent:
                    return 100;
            }
            return null;
        }
        public override double? GetMotionAxisMinValue(MotionAxis motionAxis)
        {
            switch (motionAxis)
            {
                case MotionAxis.ExtraWindLeftPercent:
                case MotionAxis.ExtraWindRightPercent:
                case MotionAxis.ExtraWindCenterPercent:
                    return 0;
            }
            return null;
        }

        /// <summary>
        /// Wind needs no premix limiting, so the incoming state is returned as is.
        /// </summary>
        public IMotionState Premix(ITimeData timeData, IMotionState state)
        {
            return state;
        }

        public override void ResetSetupWarnings()
        {
        }

        public override void ResetStatesBeforeStarting()
        {
        }
        public abstract override GeometryResult Update(ITimeData timeData, IMotionState state, WindAxisSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext);

        /// <summary>
        /// The input is clamped to 0..100 and then scaled by the fan's MaxPercent, itself bounded
        /// by Clamp(0, 100). The result is mapped from 0..100 onto -1..+1. For example, 80 percent
        /// with MaxPercent 50 gives 40 and then -0.2; 0 percent always gives -1, and 100 percent
        /// with MaxPercent 100 gives +1.
        /// </summary>
        protected static double NormalizeWind(double percent, WindFanSettings settings)
        {
            percent = Math.Max(0, Math.Min(100, percent));
            percent = percent * ((double)settings.MaxPercent).Clamp(0, 100) / 100d;
            var value = (percent / 50) - 1;
            return Math.Max(-1, Math.Min(+1, value));
        }

    }
}
