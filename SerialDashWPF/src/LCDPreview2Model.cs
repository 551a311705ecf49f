using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SerialDashWPF
{
    /// <summary>
    /// Represents the model for the LCD preview.
    /// </summary>
    public class LCDPreview2Model : INotifyPropertyChanged
    {
        private List<List<string>> _Items = new List<List<string>>();

        /// <summary>
        /// Gets or sets the items of the model.
        /// </summary>
        public List<List<string>> Items
        {
            get { return _Items; }
            set
            {
                // This compares references. A new list always notifies, but changing the current
                // list in place does not.
                if (Equals(_Items, value))
                    return;

                _Items = value;
                OnPropertyChanged(PropertyChangeArgs.Items);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LCDPreview2Model"/> class.
        /// </summary>
        /// <param name="text">The text to be displayed on the LCD.</param>
        public LCDPreview2Model(string text)
        {
            // Split the text into lines and pad each line to 20 characters
            text = string.Join("", text.Replace("\r", "").Split('\n').Select(i => i.PadRight(20)));
            // Ensure the text is 80 characters long
            text = text.PadRight(80).Substring(0, 80);

            // Split the text into 4 lines
            var lines = new List<string>();
            // Each source line becomes one row padded to 20, e.g. "ab\r\ncd" gives "ab" and "cd"
            // rows plus two blank ones. A line over 20 characters is not cut, so it spills into
            // the next row. Null text throws.
            for (var i = 0; i < 4; i++)
            {
                // Row i is characters 20*i to 20*i+19 of the 80-character string.
                lines.Add(text.Substring(20 * i, 20));
            }

            // Convert each line to a list of characters
            Items = lines.Select(i => new List<string>(i.Select(j => j.ToString()))).ToList();
        }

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
