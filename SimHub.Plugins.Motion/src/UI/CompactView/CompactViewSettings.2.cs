/*
 * Holds a compact view's display options as bindable properties: transparency, hiding of disabled
 * effects and slider visibility. Each setter ignores unchanged values and raises PropertyChanged
 * so bound controls refresh. WindowBackGround has no field of its own: it is computed from
 * Transparent and left out of JSON.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace SimHub.Plugins.Motion.UI.CompactView
{
    public class CompactViewSettings : INotifyPropertyChanged
    {
        private bool transparent;
        private bool hideDisabledEffects;
        /// <summary>
        /// Sliders start visible; the other two flags start false.
        /// </summary>
        private bool showSliders=true;

        public bool Transparent
        {
            get { return transparent; }
            set
            {
                if (transparent == value) return;
                transparent = value;
                // WindowBackGround has no setter, so this notification is what makes bindings read
                // it again after Transparent changes.
                OnPropertyChanged(nameof(WindowBackGround));
                OnPropertyChanged(nameof(Transparent));
            }
        }
        public bool HideDisabledEffects
        {
            get { return hideDisabledEffects; }
            set
            {
                if (hideDisabledEffects == value) return;
                hideDisabledEffects = value;
                OnPropertyChanged(nameof(HideDisabledEffects));
            }
        }

        public bool ShowSliders
        {
            get { return showSliders; }
            set
            {
                if (showSliders == value) return;
                showSliders = value;
                OnPropertyChanged(nameof(ShowSliders));
            }
        }

        [JsonIgnore]
        public Brush WindowBackGround
        {
            get             {
                // When opaque, the application-wide "WhiteBrush" resource is used; the as cast
                // yields null if that resource is not a Brush.
                if (!Transparent)
                    return Application.Current.Resources["WhiteBrush"] as Brush;
                // A black brush with alpha 1 out of 255: practically invisible, but still a
                // painted color rather than no background.
                return new SolidColorBrush(Color.FromArgb(0x01, 0x00, 0x00, 0x00));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
