using SimHub.Plugins.Motion.Effects.Base.Settings;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    /// <summary>
    /// Settings configuration for the Surge6Dofs effect.
    /// Inherits from SurgeEffectSettings and adds a property for "Forward When Braking".
    /// </summary>
    public class Surge6DofsEffectSettings : SurgeEffectSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether forward motion should be simulated when braking.
        /// </summary>
        public bool ForwardWhenBraking
        {
            // Defaults to true through the backing field below.
            get
            {
                return this.forwardWhenBraking;
            }

            set
            {
                // Skipping equal values avoids raising change notifications that did nothing.
                if (this.forwardWhenBraking == value)
                {
                    return;
                }

                this.forwardWhenBraking = value;
                // Raised only after the field holds the new value, so listeners read the updated
                // setting.
                this.NotifyPropertyChanged(nameof(ForwardWhenBraking));
            }
        }

        /// <summary>
        /// Field to store the value of "Forward When Braking" setting.
        /// Initialized as true by default.
        /// </summary>
        private bool forwardWhenBraking = true;
    }
}
