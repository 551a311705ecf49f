/*
 * Holds the compact view's display options and raises change notifications for bindings. Each
 * setter ignores assignments of the current value and otherwise calls OnPropertyChanged.
 * Transparent also drives the derived WindowBackGround brush, which is excluded from JSON.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace SimHub.Plugins.Motion.UI.CompactView
{
    public partial class CompactViewSettings : INotifyPropertyChanged
    {
        private bool transparent;
        private bool hideDisabledEffects;
        /// <summary>
        /// Sliders start visible; the other two options start false.
        /// </summary>
        private bool showSliders = true;

        public bool Transparent
        {
            get => transparent;
            set
            {
                if (transparent == value)
                    return;

                transparent = value;
                // WindowBackGround has no setter or field of its own, so this notification is what
                // makes bindings re-read the brush when transparency flips.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(WindowBackGround)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Transparent)));
            }
        }

        public bool HideDisabledEffects
        {
            get => hideDisabledEffects;
            set
            {
                if (hideDisabledEffects == value)
                    return;

                hideDisabledEffects = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HideDisabledEffects)));
            }
        }

        public bool ShowSliders {
            get => showSliders;
            set
            {
                if (showSliders == value)
                    return;

                showSliders = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowSliders)));
            }
            
        }

        /// <summary>
        /// Derived from Transparent on every read, so it is left out of serialization.
        /// </summary>
        [JsonIgnore]
        public Brush WindowBackGround
        {
            get
            {
                // The resource lookup uses "as", so this yields null if "WhiteBrush" is missing or
                // is not a Brush. The transparent branch builds a new black brush with alpha 1 out
                // of 255 on each read: nearly invisible but not fully transparent.
                if (!Transparent)
                    return System.Windows.Application.Current.Resources["WhiteBrush"] as Brush;
                else
                    return new SolidColorBrush(Color.FromArgb(0x01, 0x00, 0x00, 0x00));
            }
        }
    }
}
