/*
 * WPF control whose XAML content is built by InitializeComponent; it exposes the surge effect it
 * shows as a dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaction logic for SurgeEffectUI.xaml
    /// </summary>
    public partial class SurgeEffectUI : UserControl
    {
        public SurgeEffectUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The key is public but the wrapper is internal, so code outside this assembly reaches the
        /// value only through GetValue or SetValue with this key.
        /// </summary>
        public static readonly DependencyProperty EffectProperty =
            DependencyProperty.Register(nameof(Effect), typeof(SurgeEffect), typeof(SurgeEffectUI), new PropertyMetadata(default(SurgeEffect)));

        internal SurgeEffect Effect
        {
            get => (SurgeEffect)GetValue(EffectProperty);
            set => SetValue(EffectProperty, value);
        }
    }
}
