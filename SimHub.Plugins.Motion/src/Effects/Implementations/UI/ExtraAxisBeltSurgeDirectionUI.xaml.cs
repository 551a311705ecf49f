/*
 * Gives the surge direction markup a bindable ExtraAxisBeltSurgeEffect. It starts null, so
 * bindings in the layout have nothing to show until a host supplies the effect.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaktionslogik für ExtraAxisBeltSurgeDirectionUI.xaml
    /// </summary>
    public partial class ExtraAxisBeltSurgeDirectionUI : UserControl
    {
        public static readonly DependencyProperty ExtraAxisBeltSurgeEffectProperty = DependencyProperty.Register(
            nameof(ExtraAxisBeltSurgeEffect), typeof(ExtraAxisBeltSurgeEffect), typeof(ExtraAxisBeltSurgeDirectionUI), new PropertyMetadata(default(ExtraAxisBeltSurgeEffect))
        );

        /// <summary>
        /// The property shares its name with its type, which C# allows. The casts and typeof still
        /// resolve to the type.
        /// </summary>
        public ExtraAxisBeltSurgeEffect ExtraAxisBeltSurgeEffect
        {
            get => (ExtraAxisBeltSurgeEffect)GetValue(ExtraAxisBeltSurgeEffectProperty);
            set => SetValue(ExtraAxisBeltSurgeEffectProperty, value);
        }

        public ExtraAxisBeltSurgeDirectionUI()
        {
            InitializeComponent();
        }
    }
}
