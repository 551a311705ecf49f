/*
 * A TextBlock that draws a drop shadow whose settings come from a TextItem. Setting TextItem binds
 * UseShadow to the item's ShowShadow flag. Each change of UseShadow either attaches a
 * DropShadowEffect or removes it. The effect is created lazily, and its depth, direction, color,
 * blur and opacity are bound to the TextItem's shadow properties through this control.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Effects;

namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    public class TextBlockWShadow : TextBlock
    {
        public static readonly DependencyProperty TextItemProperty = DependencyProperty.Register("TextItem", typeof(TextItem), typeof(TextBlockWShadow), new PropertyMetadata(new PropertyChangedCallback(textItemChanged)));

        private static void textItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TextBlockWShadow).TextItemChanged();
        }

        public TextItem TextItem
        {
            get { return (TextItem)GetValue(TextItemProperty); }
            set { SetValue(TextItemProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so no effect is applied until the bound flag turns true.
        /// </summary>
        public static readonly DependencyProperty UseShadowProperty = DependencyProperty.Register("UseShadow", typeof(bool), typeof(TextBlockWShadow), new PropertyMetadata(false, new PropertyChangedCallback(useShadowChanged)));

        public bool UseShadow
        {
            get { return (bool)GetValue(UseShadowProperty); }
            set { SetValue(UseShadowProperty, value); }
        }

        private static void useShadowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TextBlockWShadow).UseShadowChanged();
        }

        /// <summary>
        /// Created on the first enable and kept when the shadow is turned off, so re-enabling
        /// reuses it with its bindings.
        /// </summary>
        private DropShadowEffect shadow;

        private void UseShadowChanged()
        {
            if (UseShadow)
            {
                if (shadow == null)
                {
                    shadow = new DropShadowEffect();
                    // The bindings use the path "TextItem.…" with this control as the source, so
                    // replacing TextItem retargets them without rebuilding the effect.
                    BindingOperations.SetBinding(shadow, DropShadowEffect.ShadowDepthProperty, new Binding("TextItem.ShadowDepth") { Source = this });
                    BindingOperations.SetBinding(shadow, DropShadowEffect.DirectionProperty, new Binding("TextItem.ShadowDirection") { Source = this });
                    BindingOperations.SetBinding(shadow, DropShadowEffect.ColorProperty, new Binding("TextItem.ShadowColor") { Source = this });
                    BindingOperations.SetBinding(shadow, DropShadowEffect.BlurRadiusProperty, new Binding("TextItem.ShadowBlur") { Source = this });
                    BindingOperations.SetBinding(shadow, DropShadowEffect.OpacityProperty, new Binding("TextItem.ShadowOpacity") { Source = this });
                }
                Effect = shadow;
            }
            else
            {
                // This only detaches the effect; the shadow object and its bindings remain for
                // later reuse.
                Effect = null;
            }
        }

        private void TextItemChanged()
        {
            // Any value set directly on UseShadow is replaced by this binding each time TextItem
            // changes.
            SetBinding(UseShadowProperty, new Binding("TextItem.ShowShadow") { Source = this });
        }
    }
}
