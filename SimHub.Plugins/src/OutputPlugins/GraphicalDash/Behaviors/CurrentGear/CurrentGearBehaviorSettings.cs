/*
 * Holds the flags, colours and interval for the gear behavior and raises PropertyChanged on each
 * real change so bound editors refresh. Every setter returns early when the new value equals the
 * stored one, so assigning the same value raises no event. Toggling either flash flag also raises
 * a change for the derived HasFlash, which combines both flags. HasFlash and LinkedBehavior are
 * marked JsonIgnore, so they are kept out of the JSON form.
 */
using System.ComponentModel;
using System.Windows.Media;
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.CurrentGear
{
    public class CurrentGearBehaviorSettings : ISettingsBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Both flash flags start false, so a new behavior shows fixed default colours until one is
        /// enabled.
        /// </summary>
        private bool _useTextColorFlash;

        private Color _defaultTextColor = System.Windows.Media.Colors.White;

        private Color _flashTextColor = System.Windows.Media.Colors.Red;

        private bool _useBackgroundFlashColor;

        /// <summary>
        /// The transparent default background leaves whatever lies behind the element visible.
        /// </summary>
        private Color _defaultBackgroundColor = System.Windows.Media.Colors.Transparent;

        private Color _flashBackgroundColor = System.Windows.Media.Colors.PaleVioletRed;

        /// <summary>
        /// This is copied into the blinker's BlinkTime on each colour query in CurrentGearBehavior.
        /// Any int is accepted, including zero or negative values.
        /// </summary>
        private int _flashInterval = 100;

        /// <summary>
        /// This back-reference to a behavior is assigned at runtime rather than loaded from JSON.
        /// </summary>
        private DashControlBehaviorBase _linkedBehavior;

        public bool UseTextColorFlash
        {
            get => _useTextColorFlash;
            set
            {
                if (_useTextColorFlash == value)
                {
                    return;
                }

                _useTextColorFlash = value;
                // HasFlash has no setter of its own, so its change notice must be raised here and
                // in the background flag setter. Without it, bindings to HasFlash would keep a
                // stale value.
                OnPropertyChanged(nameof(this.HasFlash));
                OnPropertyChanged(nameof(this.UseTextColorFlash));
            }
        }

        public Color DefaultTextColor
        {
            get => _defaultTextColor;
            set
            {
                // Color is a struct compared by value, so assigning an identical colour raises no
                // event. The same holds for the other colour setters.
                if (Color.Equals(_defaultTextColor, value))
                {
                    return;
                }

                _defaultTextColor = value;
                OnPropertyChanged(nameof(this.DefaultTextColor));
            }
        }

        public Color FlashTextColor
        {
            get => _flashTextColor;
            set
            {
                if (Color.Equals(_flashTextColor, value))
                {
                    return;
                }

                _flashTextColor = value;
                OnPropertyChanged(nameof(this.FlashTextColor));
            }
        }

        public bool UseBackgroundFlashColor
        {
            get => _useBackgroundFlashColor;
            set
            {
                if (_useBackgroundFlashColor == value)
                {
                    return;
                }

                _useBackgroundFlashColor = value;
                OnPropertyChanged(nameof(this.HasFlash));
                OnPropertyChanged(nameof(this.UseBackgroundFlashColor));
            }
        }

        public Color DefaultBackgroundColor
        {
            get => _defaultBackgroundColor;
            set
            {
                if (Color.Equals(_defaultBackgroundColor, value))
                {
                    return;
                }

                _defaultBackgroundColor = value;
                OnPropertyChanged(nameof(this.DefaultBackgroundColor));
            }
        }

        public Color FlashBackgroundColor
        {
            get => _flashBackgroundColor;
            set
            {
                if (Color.Equals(_flashBackgroundColor, value))
                {
                    return;
                }

                _flashBackgroundColor = value;
                OnPropertyChanged(nameof(this.FlashBackgroundColor));
            }
        }

        /// <summary>
        /// This is true when either flag is set. For example, text flash off with background flash
        /// on gives true.
        /// </summary>
        [JsonIgnore]
        public bool HasFlash => this.UseTextColorFlash || this.UseBackgroundFlashColor;

        public int FlashInterval
        {
            get => _flashInterval;
            set
            {
                if (_flashInterval == value)
                {
                    return;
                }

                _flashInterval = value;
                OnPropertyChanged(nameof(this.FlashInterval));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [JsonIgnore]
        public DashControlBehaviorBase LinkedBehavior
        {
            get => _linkedBehavior;
            set
            {
                // object.Equals accepts null on either side, so clearing an already empty link
                // raises nothing.
                if (Equals(_linkedBehavior, value))
                {
                    return;
                }

                _linkedBehavior = value;
                OnPropertyChanged(nameof(this.LinkedBehavior));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes a change with no subscribers do nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
