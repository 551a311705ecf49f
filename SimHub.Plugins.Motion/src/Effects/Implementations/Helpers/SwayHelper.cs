/*
 * Holds whether the current game reports the data needed for swaying haptics, and raises
 * PropertyChanged only when that value actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.Motion.Effects.Implementations.Helpers
{
    /// <summary>
    /// A Helper class that sways haptics based on perceptual forces.
    /// </summary>
    public class SwayHelper : INotifyPropertyChanged
    {
        private bool isPerceptualForcesAvailable = true;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Newtonsoft JSON skips this property, so its value comes from UpdateCurrentGameOptions or
        /// direct sets rather than from serialized data.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsPerceptualForcesAvailable
        {
            get => isPerceptualForcesAvailable;
            set
            {
                if (isPerceptualForcesAvailable == value)
                    return;
                isPerceptualForcesAvailable = value;
                OnPropertyChanged();
            }
        }

        public void UpdateCurrentGameOptions(GameReaderCommon.Feedback.FeedbackCapabilities feedbackCapabilities)
        {
            // Both local velocity and yaw change velocity must be reported; if either is missing,
            // the flag turns off.
            IsPerceptualForcesAvailable = feedbackCapabilities.LocalVelocity && feedbackCapabilities.YawChangeVelocity;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
