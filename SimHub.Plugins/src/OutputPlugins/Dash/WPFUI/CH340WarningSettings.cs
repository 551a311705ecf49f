/*
 * Holds one shared, change-notifying flag for whether the CH340G warning is shown. The static
 * Instance is the copy the program shares, and only real changes raise PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    public class CH340WarningSettings : INotifyPropertyChanged
    {
        private bool _showCH340GWarning;

        public bool ShowCH340GWarning
        {
            get { return _showCH340GWarning; }
            set
            {
                if (_showCH340GWarning == value)
                    return;

                _showCH340GWarning = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Created once when the type loads. Everything that reads or binds to this field sees the
        /// same object unless it is reassigned.
        /// </summary>
        public static CH340WarningSettings Instance = new CH340WarningSettings();

        /// <summary>
        /// Handlers are not saved with the settings when the object is serialized.
        /// </summary>
        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
