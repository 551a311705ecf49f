/*
 * WPF control whose XAML content is built by InitializeComponent; it exposes the suspension effect
 * it shows as a dependency property, so that effect can be set by a binding.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaction logic for SuspensionEffectUI.xaml
    /// </summary>
    public partial class SuspensionEffectUI : UserControl
    {
        public SuspensionEffectUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered under the SuspensionEffect name with a null default; the wrapper property
        /// below reads and writes through this key.
        /// </summary>
        public static readonly DependencyProperty SuspensionEffectProperty =
            DependencyProperty.Register(nameof(SuspensionEffect), typeof(SuspensionEffect), typeof(SuspensionEffectUI), new PropertyMetadata(default(SuspensionEffect)));

        public SuspensionEffect SuspensionEffect
        {
            get => (SuspensionEffect)GetValue(SuspensionEffectProperty);
            set => SetValue(SuspensionEffectProperty, value);
        }
    }
}
