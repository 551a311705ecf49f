/*
 * A user control that edits a double Value and resets it to DefaultValue, keeping ButtonEnabled in
 * step with whether the two differ. Both value properties share one change callback, so changing
 * either one recomputes the flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// Interaction logic for SHResetDoubleButton.xaml
    /// </summary>
    public partial class SHResetDoubleButton : UserControl
    {
        public SHResetDoubleButton()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register("DefaultValue", typeof(double), typeof(SHResetDoubleButton), new PropertyMetadata(0.0, changed));
        /// <summary>
        /// Binds two-way by default, so a reset writes DefaultValue back to whatever Value is bound
        /// to.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(SHResetDoubleButton), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, changed));
        public static readonly DependencyProperty ButtonEnabledProperty = DependencyProperty.Register("ButtonEnabled", typeof(bool), typeof(SHResetDoubleButton), new PropertyMetadata(false));

        public bool ButtonEnabled
        {
            get { return (bool)GetValue(ButtonEnabledProperty); }
            set { SetValue(ButtonEnabledProperty, value); }
        }        
        
        public double DefaultValue
        {
            get { return (double)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The reset button is enabled only while Value differs from DefaultValue.
        /// </summary>
        private static void changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (SHResetDoubleButton)d;
            // The comparison is exact: with DefaultValue 1.0, a Value of 1.5 enables the button
            // and a Value of 1.0 disables it. Both start at 0.0, which matches ButtonEnabled's
            // default of false.
            button.ButtonEnabled = button.Value != button.DefaultValue;
        }

        private void resetClick_click(object sender, RoutedEventArgs e)
        {
            Value = DefaultValue;
        }
    }
}
