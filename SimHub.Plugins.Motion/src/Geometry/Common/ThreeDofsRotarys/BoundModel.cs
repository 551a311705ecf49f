/*
 * Holds a named High and Low pair of doubles for data binding, raising PropertyChanged only when a
 * setter stores a different value.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.Motion.Geometry.Common.ThreeDofsRotarys
{
    public class BoundModel : INotifyPropertyChanged
    {
        private string _name;
        private double _high;
        private double _low;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get => _name;
            set
            {
                // Ordinal comparison treats differently cased names as changes and two nulls as
                // equal.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                OnPropertyChanged();
            }
        }

        public double High
        {
            get => _high;
            set
            {
                // Exact comparison; because NaN never equals itself, assigning NaN raises a
                // notification every time.
                if (_high == value)
                {
                    return;
                }

                _high = value;
                OnPropertyChanged();
            }
        }

        public double Low
        {
            get => _low;
            set
            {
                if (_low == value)
                {
                    return;
                }

                _low = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling setter's property name; nothing is raised when
        /// there are no subscribers.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
