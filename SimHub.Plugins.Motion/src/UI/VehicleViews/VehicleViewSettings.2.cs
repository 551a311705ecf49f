/*
 * Holds the Showflight flag on a shared static instance. Its setter raises both a plain Changed
 * event and PropertyChanged, so code subscribed to either one is told when the flag flips.
 */
using System;
using System.ComponentModel;

namespace SimHub.Plugins.Motion.UI.VehicleViews
{
    public class VehicleViewSettings : INotifyPropertyChanged
    {
        private bool showflight;
        /// <summary>
        /// The class has no explicit constructor, so other instances can be created. Instance is
        /// the one that VehicleViewSide reads and listens to.
        /// </summary>
        private static readonly VehicleViewSettings instance = new VehicleViewSettings();

        public static VehicleViewSettings Instance => instance;

        public bool Showflight
        {
            get => showflight;
            set
            {
                if (showflight == value)
                    return;

                showflight = value;
                // Changed is raised before PropertyChanged, and neither is raised when the value
                // is set to what it already is.
                OnShowflightChanged();
                OnPropertyChanged(nameof(Showflight));
            }
        }
        /// <summary>
        /// Public, so Changed can also be raised without changing the flag.
        /// </summary>
        public void OnShowflightChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
        public event EventHandler Changed;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
