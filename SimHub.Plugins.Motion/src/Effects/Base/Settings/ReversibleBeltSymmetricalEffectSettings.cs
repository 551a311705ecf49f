using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    /// <summary>
    /// Symmetrical belt effect on an extra axis whose target direction can be changed.
    /// </summary>
    public class ReversibleBeltSymmetricalEffectSettings : BeltSymmetricalEffectSettings
    {
        private bool _reverseDirection;
        /// <summary>
        /// Only stores the flag and raises a change notification; the code that reads this setting
        /// applies the reversed direction.
        /// </summary>
        public bool ReverseDirection
        {
            get => _reverseDirection;
            set
            {
                if (_reverseDirection == value) return;

                _reverseDirection = value;

                NotifyPropertyChanged();
            }
        }
    }
}
