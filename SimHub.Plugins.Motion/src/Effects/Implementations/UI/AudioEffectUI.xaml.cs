/*
 * Code-behind for a WPF user control that holds one AudioEffect object in a dependency property
 * for the control's markup to work with.
 */
using System.Windows;
using System.Windows.Controls;


namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{

    /// <summary>
    /// Interaction logic for AudioEffectUI.xaml
    /// </summary>
    public partial class AudioEffectUI : UserControl
    {
        /// <summary>
        /// Registered with no metadata, so the value is null until a caller or binding sets it.
        /// </summary>
        public static readonly DependencyProperty AudioEffectProperty = DependencyProperty.Register(
            nameof(AudioEffect), typeof(AudioEffect), typeof(AudioEffectUI));

        public AudioEffectUI()
        {
            InitializeComponent();
        }

        public AudioEffect AudioEffect
        {
            get => (AudioEffect)GetValue(AudioEffectProperty);
            set => SetValue(AudioEffectProperty, value);
        }
    }
}
