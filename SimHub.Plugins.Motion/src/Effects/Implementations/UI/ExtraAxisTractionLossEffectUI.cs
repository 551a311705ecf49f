/*
 * WPF control whose XAML content is built by InitializeComponent; it exposes the traction loss
 * effect it displays as a dependency property, so XAML bindings can supply that effect.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaction logic for ExtraAxisTractionLossEffectUI.xaml
    /// </summary>
    public partial class ExtraAxisTractionLossEffectUI : UserControl
    {
        public ExtraAxisTractionLossEffectUI()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Registered under the SourceEffect name with a null default; both the wrapper property
        /// and bindings read and write through this key.
        /// </summary>
        public static readonly DependencyProperty SourceEffectProperty =
            DependencyProperty.Register(nameof(SourceEffect), typeof(ExtraAxisTractionLossEffect), typeof(ExtraAxisTractionLossEffectUI), new PropertyMetadata(default(ExtraAxisTractionLossEffect)));

        public ExtraAxisTractionLossEffect SourceEffect
        {
            get => (ExtraAxisTractionLossEffect)this.GetValue(SourceEffectProperty);
            set => this.SetValue(SourceEffectProperty, value);
        }
    }
}
