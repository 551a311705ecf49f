/*
 * Code-behind for a WPF control that edits one StreamDeckButtonState, which it takes through a
 * bindable dependency property.
 */
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.StreamDeckButtons
{
    /// <summary>
    /// Interaction logic for StateEditor.xaml
    /// </summary>
    public partial class StateEditor : UserControl
    {
        /// <summary>
        /// Registered without metadata, so State is null until a binding or caller sets it; the
        /// wrapper below only forwards to GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register(nameof(State), typeof(StreamDeckButtonState),typeof(StateEditor));

        public StateEditor()
        {
            this.InitializeComponent();
        }

        public StreamDeckButtonState State
        {
            get => (StreamDeckButtonState)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }
    }
}
