/*
 * Two types are defined here. One is a generic settings base whose ID list comes from the device
 * lister of BitmapDisplayBase<T> for this instance's SubFamilyId. The other is a margin with four
 * integer sides that raises PropertyChanged, with the side's name, only when that side's stored
 * value actually changes.
 */
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public abstract class BitmapDisplaySettings<T> : BitmapDisplaySettings where T : BitmapDisplaySettings
    {
        protected BitmapDisplaySettings(string ledFileName) : base(ledFileName)
        {
        }

        protected BitmapDisplaySettings()
        {
        }

        /// <summary>
        /// The result is the known devices reported by the lister for the current SubFamilyId,
        /// returned without filtering or copying.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<string> GetIdList()
        {
            var getKnownDevices = BitmapDisplayBase<T>.DeviceLister(SubFamilyId).GetKnownDevices();

            return getKnownDevices;
        }
        
    }

    public class ScreenMargin : INotifyPropertyChanged
    {
        private int _left;

        public int Left
        {
            get => _left;
            set
            {
                // Assigning the current value returns early, so no event fires. For example,
                // setting Left from 5 to 5 notifies nothing, while setting it from 5 to 8 raises
                // "Left".
                if (_left == value)
                {
                    return;
                }

                _left = value;
                OnPropertyChanged(nameof(Left));
            }
        }

        private int _top;

        public int Top
        {
            get => _top;
            set
            {
                if (_top == value)
                {
                    return;
                }

                _top = value;
                OnPropertyChanged(nameof(Top));
            }
        }

        private int _right;

        public int Right
        {
            get => _right;
            set
            {
                if (_right == value)
                {
                    return;
                }

                _right = value;
                OnPropertyChanged(nameof(Right));
            }
        }

        private int _bottom;

        public int Bottom
        {
            get => _bottom;
            set
            {
                if (_bottom == value)
                {
                    return;
                }

                _bottom = value;
                OnPropertyChanged(nameof(Bottom));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is read into a local first so that a subscriber removed after the null
            // check cannot make the invocation null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
