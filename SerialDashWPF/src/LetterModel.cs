using System;
using System.ComponentModel;

namespace SerialDashWPF
{
    /// <summary>
    /// Represents a model for a letter in the SerialDash WPF application.
    /// </summary>
    public class LetterModel : INotifyPropertyChanged
    {
        /// <summary>
        /// With the default of 10, segments are 10 long and 2 thick.
        /// </summary>
        private int _BaseSize = 10;

        /// <summary>
        /// Gets or sets the base size of the letter.
        /// </summary>
        public int BaseSize
        {
            get { return this._BaseSize; }
            set
            {
                // An equal value returns early, so neither change notification fires.
                if (this._BaseSize == value)
                    return;

                this._BaseSize = value;
                // SegmentWidth is derived from BaseSize, so it must be notified too or bindings
                // keep the old thickness. For example, 12 gives 2, and 4 or less gives 1.
                OnPropertyChanged(PropertyChangeArgs.SegmentWidth);
                OnPropertyChanged(PropertyChangeArgs.BaseSize);
            }
        }

        /// <summary>
        /// Gets the width of the segment based on the base size.
        /// </summary>
        public int SegmentWidth { get { return Math.Max(1, (int)Math.Truncate(BaseSize / 5.0)); } }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="eventArgs">The event arguments.</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
