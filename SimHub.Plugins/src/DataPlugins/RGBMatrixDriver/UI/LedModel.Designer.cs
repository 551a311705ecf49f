using System;
using System.ComponentModel;
using System.Windows.Media;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
    public class LedModel : INotifyPropertyChanged
    {
        private Color _color = Colors.Transparent;

        public event PropertyChangedEventHandler PropertyChanged;

        public Color Color
        {
            get => _color;
            set
            {
                if (Color.Equals(_color, value)) return;
                _color = value;
                NotifyOfPropertyChange(nameof(ColorBrush));
                NotifyOfPropertyChange(nameof(Color));
            }
        }

        public System.Windows.Media.Brush ColorBrush
        {
            get
            {
                var brush = new SolidColorBrush(Color);
                brush.Freeze();
                return brush;
            }
        }

        private System.Drawing.Color _originalColor;
        public System.Drawing.Color OriginalColor
        {
            get => _originalColor;
            internal set
            {
                if (_originalColor == value) return;
                _originalColor = value;
                NotifyOfPropertyChange(nameof(OriginalColor));
            }
        }

        protected void NotifyOfPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
