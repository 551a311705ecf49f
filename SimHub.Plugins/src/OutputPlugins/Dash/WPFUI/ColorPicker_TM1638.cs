/*
 * A clickable colour swatch for a single LED. The LedColor lives in a two-way-bindable dependency
 * property. Each change repaints the swatch background through the property callback. A mouse
 * click moves the colour to the next enum value. Assigning through the CLR property also raises
 * PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SerialDash;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    /// <summary>
    /// Interaction logic for ColorPicker_TM1638.xaml
    /// </summary>
    public partial class ColorPicker_TM1638 : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Maps each known LedColor to an opaque solid brush. A value with no case leaves the
        /// current background as it is.
        /// </summary>
        private void UpdateBackground()
        {
            switch (SelectedColor)
            {
                case LedColor.Green:
                    {
                        BG.Background = new SolidColorBrush(Color.FromArgb(255, 0, 255, 0));
                        break;
                    }
                case LedColor.Red:
                    {
                        BG.Background = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
                        break;
                    }
                case LedColor.Yellow:
                    {
                        BG.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 0));
                        break;
                    }
                case LedColor.Off:
                    {
                        BG.Background = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// WPF calls this on every change of the dependency property, including changes made by
        /// bindings or SetValue that bypass the CLR setter, so the swatch is repainted on every
        /// change.
        /// </summary>
        private static void updatedcallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ColorPicker_TM1638).UpdateBackground();
        }

        public LedColor SelectedColor
        {
            get { return (LedColor) GetValue(ValueProperty); }
            set
            {
                // Returning early on an unchanged value avoids a redundant SetValue and a spurious
                // PropertyChanged.
                if (SelectedColor == value)
                    return;

                SetValue(ValueProperty, value);
                // Raised only for assignments through this property; changes arriving through a
                // binding are reported by WPF and the callback instead.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to Green and binds two-way unless a binding says otherwise, so a click writes
        /// the new colour back to the bound source.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("SelectedColor", typeof(LedColor), typeof(ColorPicker_TM1638), new FrameworkPropertyMetadata(LedColor.Green, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, updatedcallback));

        public ColorPicker_TM1638()
        {
            InitializeComponent();
            // The change callback does not run for the default value, so the first paint has to
            // happen here.
            UpdateBackground();
        }

        private void BG_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Steps the underlying int by one and wraps it with modulo over the number of enum
            // members. With four members numbered 0 to 3, value 3 goes back to 0.
            SelectedColor = (LedColor) (((int) SelectedColor + 1) % System.Enum.GetValues(typeof(LedColor)).Length);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
