/*
 * Code-behind for a WPF user control that exposes one text property, Label, for its XAML to bind;
 * the control adds no other state or behaviour.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.LedBehaviourEditors
{
    /// <summary>
    /// Logique d'interaction pour LedBlink.xaml
    /// </summary>
    public partial class LedBlink : UserControl
    {
        /// <summary>
        /// Defaults to "Enable blinking" when no value is set or bound.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(string), typeof(LedBlink), new PropertyMetadata("Enable blinking"));


        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }


        public LedBlink()
        {
            InitializeComponent();
        }
    }
}
