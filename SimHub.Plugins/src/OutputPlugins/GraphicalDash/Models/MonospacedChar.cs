/*
 * Holds one character cell for monospaced text: its char, width and colour, each raising
 * PropertyChanged only when the value really changes. Char and Colour have internal setters, so
 * only code in this assembly can change them, while CharWidth can be set from anywhere.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public class MonospacedChar : INotifyPropertyChanged
    {
        public double CharWidth
        {
            get { return _charWidth; }
            set
            {
                if (_charWidth == value)
                {
                    return;
                }

                _charWidth = value;
                OnPropertyChanged(nameof(CharWidth));
            }
        }

        public char Char
        {
            get { return _char; }
            internal set
            {
                if (_char == value)
                {
                    return;
                }

                _char = value;
                OnPropertyChanged(nameof(Char));
            }
        }

        public Color Colour
        {
            get { return _colour; }
            internal set
            {
                // Color.Equals compares channel values, so an identical colour raises nothing.
                if (Color.Equals(_colour, value))
                    return;
                _colour = value;
                OnPropertyChanged(nameof(Colour));
            }
        }

        /// <summary>
        /// NonSerialized on the event's backing field keeps subscribed handlers out of binary
        /// serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers, the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        double _charWidth;
        char _char;
        Color _colour;
    }
}
