/*
 * Holds the observable list of LED view models that the matrix preview binds to. It raises
 * PropertyChanged only when the whole list is replaced, while the collection reports its own
 * additions and removals.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
    public class LedPreviewModel : INotifyPropertyChanged
    {

        public ObservableCollection<LedModel> Leds
        {
            get => _leds;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check and
                // assigning the same instance raises no notification.
                if (Equals(_leds, value))
                    return;

                _leds = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Leds)));
            }
        }
        private ObservableCollection<LedModel> _leds = new ObservableCollection<LedModel>();

        public LedPreviewModel()
        {

        }


        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;


        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;

            handler?.Invoke(this, eventArgs);
        }
    }
}
