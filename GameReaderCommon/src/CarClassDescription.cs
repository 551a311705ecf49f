/*
 * Describes a car class by name, background color and text color. The colors are stored as strings
 * (ClassColor serialized to JSON) and exposed as WPF Color values for binding. Setting ClassColor
 * recomputes ClassTextColor through the palette. Each color change raises PropertyChanged for both
 * the string property and its Color counterpart, so bindings to either one refresh.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Windows.Media;

namespace GameReaderCommon
{
    public class CarClassDescription : INotifyPropertyChanged
    {
        /// <summary>
        /// Copies the alpha, red, green and blue channels one to one from the WPF color into a
        /// System.Drawing color.
        /// </summary>
        public static System.Drawing.Color ToDrawingColor(Color mediaColor)
        {
            return System.Drawing.Color.FromArgb(mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B);
        }

        private string className = "";

        public string ClassName
        {
            get => this.className;

            set
            {
                if (string.Equals(this.className, value, StringComparison.Ordinal) is false) { this.className = value; OnPropertyChanged(nameof(ClassName)); }
            }
        }

        private string classColor = "#FFFFFF";

        [JsonProperty]
        public string ClassColor
        {
            get => this.classColor;

            // The setter is internal, so code outside this assembly can change the color only
            // through ClassColorEx.
            internal set
            {
                if (string.Equals(this.classColor, value, StringComparison.Ordinal) is false)
                {
                    this.classColor = value;

                    // ClassColorEx is announced first, then the text color is recomputed, and
                    // ClassColor is raised last. Listeners that react to ClassColor therefore
                    // already see the new text color.
                    OnPropertyChanged(nameof(ClassColorEx));
                    OnClassColorChanged();
                    OnPropertyChanged(nameof(ClassColor));
                }
            }
        }

        private void OnClassColorChanged()
        {
            this.ClassTextColor = GameReaderCommon.GameSettings.Car.ColorPalette.TextColor(this.ClassColor);
        }

        private string classTextColor = "#000000";

        public string ClassTextColor
        {
            get => this.classTextColor;

            internal set 
            {
                if (string.Equals(this.classTextColor, value, StringComparison.Ordinal) is false) 
                { 
                    this.classTextColor = value; 
                    OnPropertyChanged(nameof(ClassTextColorEx)); 
                    OnPropertyChanged(nameof(ClassTextColor)); 
                } 
            }
        }

        [JsonIgnore]
        public Color ClassTextColorEx
        {
            get
            {
                // The string is parsed on every read, so a string the converter cannot read throws
                // here rather than when it was assigned.
                return (Color)ColorConverter.ConvertFromString(ClassTextColor);
            }
        }

        [JsonIgnore]
        public Color ClassColorEx
        {
            get
            {
                return (Color)ColorConverter.ConvertFromString(ClassColor);
            }
            set
            {
                // The value is compared against the parsed current color, so assigning the same
                // color changes nothing.
                if (Color.Equals(ClassColorEx, value)) 
                    return;

                // ToHtml writes only red, green and blue as #RRGGBB. Alpha is not kept in the
                // stored string.
                ClassColor = System.Drawing.ColorTranslator.ToHtml(ToDrawingColor(value)); 
                // The ClassColor setter has already raised this name, so listeners receive it
                // twice when the color changes.
                OnPropertyChanged(nameof(ClassColorEx));
            } 
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
