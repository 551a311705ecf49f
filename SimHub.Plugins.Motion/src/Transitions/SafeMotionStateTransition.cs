/*
 * Holds per-axis protection bookkeeping in two forms: AxisProtectionState, a mutable record of
 * plain fields, and AxisProtectionStateUI, a property-based counterpart that also carries its
 * MotionAxis and implements INotifyPropertyChanged for binding.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;

using System.Collections.Concurrent;
using System.ComponentModel;
using System.Numerics;

namespace SimHub.Plugins.Motion.Transitions
{
    internal class AxisProtectionState
    {
        public double Current;
        public double Velocity;

        /// <summary>
        /// Every axis starts Unprotected with a zero protection timer; EverProtected is internal
        /// while the other members are public.
        /// </summary>
        public AxisProtectionPhase Phase = AxisProtectionPhase.Unprotected;

        public double ProtectionTimer = 0.0;
        public double StallRemaining;
        public double StallTotalSec;

        public double RecoveryTimer;

        public double LastProtectionDuration;

        public double ExitTimer;

        internal bool EverProtected;

        public double LiveAccumulator;
        public double LastLiveWrapped;
    }

    public class AxisProtectionStateUI : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public double Current                       { get; set; }
        public double Velocity                      { get; set; }
        public AxisProtectionPhase Phase            { get; set; } = AxisProtectionPhase.Unprotected;
        public double ProtectionTimer               { get; set; } = 0.0;
        public double LastProtectionDuration        { get; set; } = 0.0;
        public double StallRemaining                { get; set; }
        public double StallTotalSec                 { get; set; }
        public double RecoveryTimer                 { get; set; }
        public double ExitTimer                     { get; set; }
        public MotionAxis MotionAxis                { get; set; }

        /// <summary>
        /// LiveAccumulator is the only member with a custom setter: it writes the field keyword's
        /// backing field and returns early when the value is unchanged, while the other members are
        /// plain auto-properties.
        /// </summary>
        public double LiveAccumulator
        {
            get; set
            {
                if (field == value)
                {
                    return;
                }

                field = value;
            }
        }
    }
}
