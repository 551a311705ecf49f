/*
 * Abstract base for motion geometries whose settings derive from GeometrySettingsBase. It supplies
 * defaults that subclasses override: no 3D view, no hardware report, no continuous yaw, and no
 * center-of-rotation or stroke and heave offset. The haptic pattern methods are left abstract.
 * Each instance creates its own limit hit counter and its angular and linear pose speed limiters
 * once, at construction. JSON serialization is opt-in. The simulator control and variation name
 * raise property change notices only when their value changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry
{
    using G2Actuators;
    using Models;
    using Common;
    using Transitions;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System;

    /// <summary>
    /// Represents motion geometry.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class MotionGeometryBase<TSettings> : MotionGeometryItemBase<TSettings>, IMotionGeometry
        where TSettings : GeometrySettingsBase
    {
        private Control simulatorControl;
        private string variationName;

        public GeometryLimitHitsCounter GeometryLimitHitsCounter { get; } = new GeometryLimitHitsCounter();
        protected AngularPoseSpeedlimiter AngularPoseSpeedLimiter { get; } = new AngularPoseSpeedlimiter();
        protected LinearPoseSpeedLimiter LinearPoseSpeedLimiter { get; } = new LinearPoseSpeedLimiter();

        protected MotionGeometryBase()
        {
        }

        [JsonIgnore]
        public virtual bool Has3DView => false;

        /// <summary>
        /// Returns null by default, in line with Has3DView being false.
        /// </summary>
        public virtual Control Get3DView()
        {
            return null;
        }

        public virtual bool HasHardwareMCReport => false;

        public abstract HapticPattern GetIdealHapticPattern();

        public abstract IEnumerable<MotionEffectComponent> GetHapticsFromCorners(HapticPattern hapticPattern,
           double[] cornerElevation,
           double maxInputValue,
           double cornerDisplacementMm,
           bool clamp = false,
           double[] alternateSourceValues = null);

        public override bool IsContinuousYawEnabled()
        {
            return false;
        }

        public override bool HasContinuousYaw()
        {
            return false;
        }

        public Control GetSimulatorControl
        {
            get { return this.simulatorControl; }
            set
            {
                // Static Equals handles null on either side, so clearing an already empty control
                // raises nothing.
                if (Equals(this.simulatorControl, value))
                {
                    return;
                }

                this.simulatorControl = value;
                RaisePropertyChanged(this, nameof(this.GetSimulatorControl));
            }
        }

        public string VariationName
        {
            get
            {
                return this.variationName;
            }

            protected set
            {
                // Ordinal comparison: names that differ only in case count as a change, and two
                // nulls count as equal.
                if (string.Equals(this.variationName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.variationName = value;
                RaisePropertyChanged(this, nameof(this.VariationName));
            }
        }

        /// <summary>
        /// Defaults to Name unless a subclass overrides it.
        /// </summary>
        public virtual string PrimaryGeometryName => Name;

        public virtual bool CanSetCenterOfRotationOffset => false;

        /// <summary>
        /// Indicates whether a geometry supports setting of motion offset.
        /// </summary>
        public virtual bool CanSetStrokeAndHeaveOffset => false;

        /// <summary>
        /// Maps index 0 to 3, 1 to 2, 2 to 1 and 3 to 0; any other index, negative or 4 and up,
        /// throws NotImplementedException.
        /// </summary>
        protected int GetOppositeCornerIndex(int index)
        {
            switch (index)
            {
                case 0:
                    return 3;
                case 1:
                    return 2;
                case 2:
                    return 1;
                case 3:
                    return 0;
            }

            throw new NotImplementedException();
        }
    }
}
