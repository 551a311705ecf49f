/*
 * Holds a frequency and gain pair, and a fixed-size holder of three such pairs.
 */
using System;

namespace LanleLio
{
    public struct MotorState : IEquatable<MotorState>
    {
        public int Frequency { get; set; }
        public double Gain { get; set; }
        public bool Equals(MotorState other)
        {
            // Both fields must match exactly, so gains compare with no tolerance.
            return other.Frequency == Frequency && other.Gain == Gain;
        }

    }

    public class MotorStates
    {
        public MotorState[] States { get; } = new MotorState[3];
    }
}
