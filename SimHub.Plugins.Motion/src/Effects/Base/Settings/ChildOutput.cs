/*
 * Abstract description of one output an effect can drive: its name, target, category, default
 * value, unit and input maximum, all fixed at construction. Its live state is read through the
 * linked ChildOuputSettings, which the store assigns. Until that link exists, IsEnabled and
 * IsActive read false and OutputValue reads 0. Subclasses decide platform availability from a
 * composite geometry, and IsActive needs the enabled flag, that availability and an attached
 * geometry.
 */
using PropertyChanged;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Settings;


namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    [AddINotifyPropertyChangedInterface]
    public abstract class ChildOutput
    {
        public ChildOutput(string name, MotionTarget motionTarget, ChildOutputCategory childOutputCategory, double defaultOutputValue, UnitKind unitKind, double inputControlMaximum)
        {
            this.Name = name;
            this.MotionTarget = motionTarget;
            this.ChildOutputCategory = childOutputCategory;
            this.DefaultOutputValue = defaultOutputValue;
            this.UnitKind = unitKind;
            this.InputControlMaximum = inputControlMaximum;
        }


        public string DirectionNormal { get; private set; }
        public string DirectionReversed { get; private set; }
        /// <summary>
        /// The only way to make an output reversible; it returns this, so it can be chained onto a
        /// constructor call.
        /// </summary>
        public ChildOutput SetDirections(string normal, string reversed)
        {
            this.DirectionNormal = normal;
            this.DirectionReversed = reversed;
            this.IsReversible = true;
            return this;
        }


        public bool IsReversible { get; private set; }
        /// <summary>
        /// Gives -1 only when the output is reversible and its settings say reversed. A
        /// non-reversible output stays at 1 even if IsReversed is true. When reversible, the
        /// settings must already be linked, because this line reads them without a null check.
        /// </summary>
        public double Sign => this.IsReversible && this.ChildOuputSettings.IsReversed ? -1 : 1;
        public IMotionGeometry AttachedGeometry { get; internal set; }
        public bool IsEnabled => this.ChildOuputSettings?.IsEnabled ?? false;
        public bool IsActive => (this.ChildOuputSettings?.IsEnabled ?? false) && this.IsAvailableOnCurrentPlatform && this.AttachedGeometry != null;
        public double OutputValue => this.ChildOuputSettings?.OutputValue ?? 0;
        public string UnitLabel => this.UnitKind.GetShortLabel();
        /// <summary>
        /// Builds a composite format string for string.Format; for a unit format "0.0" it yields
        /// "{0:0.0}".
        /// </summary>
        public string IdealFormat => "{0:" + this.UnitKind.GetIdealFormat() + "}";
        public bool IsAvailableOnCurrentPlatform { get; internal set; }
        public ChildOuputSettings ChildOuputSettings { get; set; }


        internal abstract bool AvailableOnCurrentPlatform(ICompositeGeometry geometry);

        public string Name { get; }
        public MotionTarget MotionTarget { get; }
        public ChildOutputCategory ChildOutputCategory { get; }
        public double DefaultOutputValue { get; }
        public UnitKind UnitKind { get; }
        public double InputControlMaximum { get; }
        public MotionEffectFilteredCollection FriendlyCollection { get; internal set; }
    }
}
