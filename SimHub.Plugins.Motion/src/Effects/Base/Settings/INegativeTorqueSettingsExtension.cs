using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    /// <summary>
    /// Extension methods that turn one source value into motion components according to the
    /// negative torque settings.
    /// </summary>
    public static class INegativeTorqueSettingsExtension
    {
        /// <summary>
        /// Returns a sequence of motion effect components adjusted for negative torque according to the specified settings.
        /// </summary>
        /// <remarks>This method allows for fine-grained control over how negative torque is handled in motion simulation, supporting scenarios such as disabling negative torque, limiting its effect, or using absolute values for negative torque. This is useful for simulating various vehicle or device behaviors where negative torque can have different representations or limits.</remarks>
        /// <param name="settings">The settings that define how negative torque is applied, including the selected negative torque mode and related
        /// parameters.</param>
        /// <param name="motionTarget">The motion target for which the component is being created.</param>
        /// <param name="bounds">The effect bounds that constrain the motion output.</param>
        /// <param name="sourceValue">The original input value for which motion components are generated.</param>
        /// <param name="targetAxis">The motion axis associated with the component.</param>
        /// <returns>An enumerable collection of <see cref="MotionEffectComponent"/> objects representing the processed motion
        /// effect values based on the specified negative torque mode.</returns>
        public static System.Collections.Generic.IEnumerable<MotionEffectComponent> WithNegativeTorque(this INegativeTorqueSettings settings, MotionTarget motionTarget, EffectBounds bounds, double sourceValue, MotionAxis targetAxis)
        {
            // Each mode yields exactly one component holding both the raw source value and the
            // shaped value; an unknown mode value yields nothing.
            switch (settings.NegativeTorqueMode)
            {
                case NegativeTorqueMode.Disabled:
                    // Zero and negative values fall to the else branch, so the output is never
                    // below zero in this mode.
                    if (sourceValue > 0)
                    {
                        yield return new MotionEffectComponent(motionTarget, targetAxis, sourceValue, sourceValue, bounds, true);
                    }
                    else
                    {
                        // The raw value is still passed along while the output is clamped to 0,
                        // for example -12 gives an output of 0.
                        yield return new MotionEffectComponent(motionTarget, targetAxis, sourceValue, 0, bounds, true);
                    }
                    break;
                case NegativeTorqueMode.Limited:
                    // Try to force the belt to pull instead of push
                    yield return new MotionEffectComponent(motionTarget, targetAxis, sourceValue, sourceValue < 0 ? sourceValue * settings.NegativeTorqueLimitPercent / 100 : sourceValue, bounds, true);
                    break;
                case NegativeTorqueMode.Absolute:
                    // Negative values are mirrored, so -12 becomes 12 and the belt output never
                    // changes sign in this mode.
                    yield return new MotionEffectComponent(motionTarget, targetAxis, sourceValue, System.Math.Abs(sourceValue), bounds, true);
                    break;
            }
        }
    }
}
