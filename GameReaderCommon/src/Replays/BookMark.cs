/*
 * Holds one replay bookmark as a pair of integer bounds and a text description. Each setter
 * returns early on an equal value. Otherwise it stores the new value and raises PropertyChanged
 * with that property's name.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GameReaderCommon.Replays
{
    public class BookMark : System.ComponentModel.INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private int rangeMin;

        public int RangeMin
        {
            get { return rangeMin; }
            set
            {
                if (rangeMin == value)
                    return;

                rangeMin = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// No check keeps RangeMax at or above RangeMin; each bound is set on its own.
        /// </summary>
        private int rangeMax;

        public int RangeMax
        {
            get { return rangeMax; }
            set
            {
                if (rangeMax == value)
                    return;

                rangeMax = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The comparison is ordinal, so a change in letter case counts as a change and raises the
        /// event.
        /// </summary>
        private string description = "No description";

        public string Description
        {
            get { return description; }
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal))
                    return;

                description = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills in the name of the calling property, so setters pass no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
