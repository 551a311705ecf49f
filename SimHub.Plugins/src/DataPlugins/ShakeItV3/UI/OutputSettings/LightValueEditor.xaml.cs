/*
 * A WPF control holding an integer light value that the minus and plus buttons step down or up by
 * one, and that mouse wheel turns over its text also step. Each change goes through Clamp with
 * bounds 0 and 100 before it is stored.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings
{
    /// <summary>
    /// Logique d'interaction pour LightValueEditor.xaml
    /// </summary>
    public partial class LightValueEditor : UserControl
    {
        /// <summary>
        /// The default is 0. BindsTwoWayByDefault lets a binding on Value write the button and
        /// wheel changes back to its source without setting a binding mode.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
    DependencyProperty.Register("Value", typeof(int), typeof(LightValueEditor),
        new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public LightValueEditor()
        {
            InitializeComponent();
        }

        private void ButtonMinus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Value = (Value - 1).Clamp(0, 100);
        }

        private void ButtonPlus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Value = (Value + 1).Clamp(0, 100);
        }

        private void TextBlock_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel delta goes through Clamp(-1, 1) before it is added, so the step does not
            // take the raw Delta size.
            Value = (Value + e.Delta.Clamp(-1, 1)).Clamp(0,100);
            // Marking the event handled stops it bubbling to parent controls, such as a
            // surrounding scroll area.
            e.Handled = true;
        }
    }
}
