/*
 * Makes an ExtraAxisFrontRearTractionLossEffect available to the control's markup through the
 * SourceEffect dependency property, which is null by default.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaktionslogik für ExtraAxisFrontRearTractionLossEffectUI.xaml
    /// </summary>
    public partial class ExtraAxisFrontRearTractionLossEffectUI : UserControl
    {
        /// <summary>
        /// Because this is a dependency property, a new value set through code or a binding updates
        /// any markup bound to SourceEffect without extra notification code here.
        /// </summary>
        public static readonly DependencyProperty SourceEffectProperty = DependencyProperty.Register(
            nameof(SourceEffect), typeof(ExtraAxisFrontRearTractionLossEffect), typeof(ExtraAxisFrontRearTractionLossEffectUI), new PropertyMetadata(default(ExtraAxisFrontRearTractionLossEffect))
        );

        public ExtraAxisFrontRearTractionLossEffect SourceEffect
        {
            get => (ExtraAxisFrontRearTractionLossEffect)GetValue(SourceEffectProperty);
            set => SetValue(SourceEffectProperty, value);
        }

        public ExtraAxisFrontRearTractionLossEffectUI()
        {
            InitializeComponent();
        }
    }
}
