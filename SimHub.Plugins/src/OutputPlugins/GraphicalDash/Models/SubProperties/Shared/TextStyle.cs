/*
 * Holds the font weight, style, size and colour for dashboard text, and the property grid shows it
 * as an expandable group. Each setter stores the new value and raises PropertyChanged through
 * OnPropertyChanged only when that value differs from the stored one. Bound views therefore
 * refresh without repeated notifications for unchanged values.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.SubProperties.Shared
{
    [ExpandableObject]
    public class TextStyle : INotifyPropertyChanged
    {
        private FontWeight fontWeight;
        private FontStyle fontStyle = FontStyles.Normal;
        private double fontSize = 20;
        private Color textColor = Colors.White;

        /// <summary>
        /// The attribute targets the event's compiler-generated backing field, so subscribers are
        /// not carried into binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public FontWeight FontWeight
        {
            get { return fontWeight; }
            set
            {
                if (fontWeight == value)
                {
                    return;
                }
                fontWeight = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FontWeight)));
            }
        }

        public FontStyle FontStyle
        {
            get { return fontStyle; }
            set
            {
                if (fontStyle == value)
                {
                    return;
                }
                fontStyle = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FontStyle)));
            }
        }

        public double FontSize
        {
            get { return fontSize; }
            set
            {
                // This is an exact double comparison. NaN never equals itself, so assigning NaN
                // raises the event every time.
                if (fontSize == value)
                {
                    return;
                }
                fontSize = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FontSize)));
            }
        }

        public Color TextColor
        {
            get { return textColor; }
            set
            {
                if (Color.Equals(textColor, value))
                {
                    return;
                }
                textColor = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TextColor)));
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The null-conditional call skips raising the event when nothing has subscribed.
            // Protected access lets subclasses raise the event for their own property names.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
