/*
 * Holds one viewer option, Showflight, on a shared static instance. Changing it raises both a
 * plain Changed event and PropertyChanged. Plain listeners such as code-behind and data bindings
 * both learn of the switch.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.Motion.UI.VehicleViews
{
    public class VehicleViewSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Static readonly, so it is created once when the type is first used. The constructor is
        /// still public, so separate instances can exist.
        /// </summary>
        private static readonly VehicleViewSettings instance = new VehicleViewSettings();
        public static VehicleViewSettings Instance { get { return instance; } }
        private bool _showflight;
        public bool Showflight
        {
            get { return _showflight; }
            set
            {
                // Assigning the current value does nothing, so no event fires and listeners are
                // not refreshed needlessly.
                if (_showflight != value)
                {
                    _showflight = value;
                    OnShowflightChanged();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Public, so a caller can force listeners to re-read the settings without changing the
        /// value.
        /// </summary>
        public void OnShowflightChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Changed;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a call from the Showflight
        /// setter reports "Showflight".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
