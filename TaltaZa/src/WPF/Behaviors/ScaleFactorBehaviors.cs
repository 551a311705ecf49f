/*
 * Provides an attached property that hides an element only in the XAML designer, by scaling it to
 * zero size through its render transform; at run time the property has no effect.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace TaltaZa.WPF.Behaviors
{
    internal static class ScaleFactorBehaviors
    {
        public static readonly DependencyProperty IsHiddenInDesignerProperty = DependencyProperty.RegisterAttached
            ("IsHiddenInDesigner", typeof(bool), typeof(ScaleFactorBehaviors), new FrameworkPropertyMetadata(false, OnIsHiddenInDesignerChanged));

        public static void SetIsHiddenInDesigner(FrameworkElement element, bool value)
        {
            element.SetValue(IsHiddenInDesignerProperty, value);
        }

        public static bool GetIsHiddenInDesigner(FrameworkElement element)
        {
            return (bool)element.GetValue(IsHiddenInDesignerProperty);
        }

        private static void OnIsHiddenInDesignerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(d)) return;
            var element = (FrameworkElement) d;
            // A render transform does not change layout, so the element keeps its space. Setting
            // the property to false clears any render transform the element had.
            element.RenderTransform = (bool)e.NewValue ? new ScaleTransform(0, 0) : null;
        }
    }
}
