/*
 * Serves as a bindable view model for one LED. It exposes the display colour, a frozen brush of
 * that colour, a margin, a source colour and an index, and each setter raises PropertyChanged only
 * when the value changes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using PropertyChanged;
using TaltaZa.Extensions;
using Color = System.Drawing.Color;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    public class LedModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Setting a new colour also announces ColorBrush, because that property is computed from
        /// Color and has no setter.
        /// </summary>
        public System.Windows.Media.Color Color


        {
            get => color;
            set
            {
                if (System.Windows.Media.Color.Equals(color, value))
                    return;
                color = value;
                OnPropertyChanged(nameof(ColorBrush));
                OnPropertyChanged(nameof(Color));
            }
        }

        /// <summary>
        /// Builds a new brush on each read. Freezing makes it immutable, which in WPF lets it be
        /// used from threads other than the one that created it.
        /// </summary>
        public Brush ColorBrush
        {
            get
            {
                var brush = new SolidColorBrush(Color);
                brush.Freeze();
                return brush;
            }
        }

        public Thickness Margin
        {
            get => margin;
            set
            {
                if (margin == value)
                    return;
                margin = value;
                OnPropertyChanged(nameof(Margin));
            }
        }

        /// <summary>
        /// Holds a System.Drawing.Color through the alias above, unlike Color. It and Index can be
        /// set only inside the assembly.
        /// </summary>
        public Color OriginalColor { get => originalColor; internal set
        {
            if (originalColor == value)
                return;
            originalColor = value;
            OnPropertyChanged(nameof(OriginalColor)); 
        }
        }        public int Index{
            get => index;internal set{
                if (index == value)
                    return;
                index = value;
                OnPropertyChanged(nameof(Index));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Private fields for properties
        private System.Windows.Media.Color color = System.Windows.Media.Colors.Transparent;
        private Thickness margin;
        private Color originalColor;
        private int index;
    }
}
