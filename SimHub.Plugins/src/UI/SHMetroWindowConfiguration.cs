/*
 * Holds the UI scale factor that SHMetroWindow instances share. It raises PropertyChanged only
 * when the value actually changes, which is what makes each window rescale its content.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.UI
{
    public class SHMetroWindowConfiguration : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A value of 1 means no scaling.
        /// </summary>
        private double _uiScale = 1;
        public double UIScale { 
            get => _uiScale;
            set
            {
                if (_uiScale == value)
                {
                    return;
                }

                _uiScale = value;
                OnPropertyChanged(nameof(UIScale));
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
