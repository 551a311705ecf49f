using Newtonsoft.Json;
using PropertyChanged;
using System.ComponentModel;
using System.Windows;
using TaltaZa;

namespace SimHub.Plugins.SimuLight.Core.Colors
{
    /// <summary>
    /// Represents correction settings specific to "night" or "ambient" scenes.
    /// </summary>
    public class SceneCorrection : INotifyPropertyChanged
    {
        /// <summary>
        /// Brightness of "ambient" scene. Must be between 0% and 100%.
        /// </summary>
        public double Brightness
        {
            get { return brightness; }
            // The equality check skips the event when the value is unchanged, so bindings are not
            // refreshed needlessly.
            set { if (brightness == value) return; brightness = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(Brightness))); }
        }
        /// <summary>
        /// Stored as a percentage; 100 leaves colours unscaled.
        /// </summary>
        private double brightness = 100;

        /// <summary>
        /// Gamma factor applied to luminosity before scaling it to final brightness. By default, it is equal to 1 (no correction). To reduce brightness in dark scenes, this value can be set to a value greater than 1; to increase it, this value can be set to a value lesser than 1 (carefull with it, could lead to blinding colors).
        /// </summary>
        public double LuminosityGamma
        {
            get { return luminosityGamma; }
            set { if (luminosityGamma == value) return; luminosityGamma = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(LuminosityGamma))); }
        }
        /// <summary>
        /// 1 means no gamma correction.
        /// </summary>
        double luminosityGamma = 1;

        internal DColor ApplyBrightness(DColor color)
        {
            // Converts the percentage to a factor: 50 scales by 0.5, 100 by 1. Nothing here limits
            // the value to 0 to 100, so out-of-range values pass straight to Scale.
            return color.Scale(Brightness / 100);
        }

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
