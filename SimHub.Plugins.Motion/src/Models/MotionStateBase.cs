/*
 * Holds one motion update as a set of double axis and accessory values. Its whole-state operations
 * (comparison, copy, scaled addition, clearing and single-axis addition) go through shared
 * delegates on MotionAxisAccessors rather than naming each property. Add and AddToAxis change this
 * instance in place.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Models
{
    /// <summary>
    /// Lightweight container that holds every simulator axis and accessory demand for a single motion
    /// update.
    /// </summary>
    public abstract class MotionStateBase : IMotionState, INotifyPropertyChanged
    {
        public double YawDegrees { get; set; }

        public double PitchDegrees { get; set; }

        public double RollDegrees { get; set; }

        public double HeaveMm { get; set; }

        public double CornerFrontLeftMm { get; set; }

        public double CornerFrontRightMm { get; set; }

        public double CornerRearLeftMm { get; set; }

        public double CornerRearRightMm { get; set; }

        public double SideLeftMm { get; set; }

        public double SideRightMm { get; set; }

        public double ExtraSurgeMm { get; set; }

        public double ExtraHeaveMm { get; set; }

        public double ExtraSurgeSecondaryMm { get; set; }

        public double ExtraPitchDegrees { get; set; }

        public double ExtraRollDegrees { get; set; }

        public double ExtraYawDegrees { get; set; }

        public double ExtraSwayMm { get; set; }

        public double ExtraTLDegrees { get; set; }

        public double ExtraTLFrontMm { get; set; }

        public double ExtraTLRearMm { get; set; }

        public double ExtraBeltTensionerLeftPercent { get; set; }

        public double ExtraBeltTensionerRightPercent { get; set; }

        public double ExtraBeltTensionerCenterPercent { get; set; }

        public double Dummy1 { get; set; }

        public double Dummy2 { get; set; }

        public double SurgeMm { get; set; }

        public double SwayMm { get; set; }

        public double ExtraWindLeftPercent { get; set; }

        public double ExtraWindRightPercent { get; set; }

        public double ExtraWindCenterPercent { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// For use by derived classes. When no name is passed, CallerMemberName fills in the name
        /// of the calling property or method. The auto-properties here do not call it.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A null other always compares unequal. Otherwise includeFans chooses between
        /// AreEqualDelegate and AreEqualWithoutFansDelegate.
        /// </summary>
        public bool ArePositionsEquals(IMotionState other, bool includeFans)
        {
            if (other == null)
            {
                return false;
            }

            return includeFans
                ? MotionAxisAccessors.AreEqualDelegate(this, other)
                : MotionAxisAccessors.AreEqualWithoutFansDelegate(this, other);
        }

        public MotionStateBase()
        {
        }

        /// <summary>
        /// A null input is ignored and leaves this state unchanged. Derived classes may override
        /// this method.
        /// </summary>
        public virtual void CopyFrom(IMotionState other)
        {
            if (other == null)
            {
                return;
            }

            MotionAxisAccessors.CopyDelegate(this, other);
        }

        public MotionStateBase(IMotionState state)
        {
            // Copies from state through the same delegate as CopyFrom, but without the null check
            // that CopyFrom makes first.
            MotionAxisAccessors.CopyDelegate(this, state);
        }

        public IMotionState Add(IMotionState state)
        {
            // A gain of 1.0 adds the other state's values unscaled.
            return Add(state, 1.0);
        }

        public IMotionState Add(IMotionState state, double gain)
        {
            // Accumulates state into this instance, scaled by gain, and returns this same instance
            // rather than a new state.
            MotionAxisAccessors.AddDelegate(this, state, gain);
            return this;
        }

        public virtual void Clear()
        {
            // Resets the axes through the shared clear delegate. The method is virtual, so derived
            // classes may override it.
            MotionAxisAccessors.ClearDelegate(this);
        }

        /// <summary>
        /// Adds a value to a single axis, selected by its identifier.
        /// </summary>
        internal void AddToAxis(MotionAxis motionAxis, double v)
        {
            MotionAxisAccessors.AddToAxisDelegate(this, motionAxis, v);
        }
    }
}
