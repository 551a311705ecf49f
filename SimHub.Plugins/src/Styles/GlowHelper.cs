/*
 * Starts the blinking glow on a UI element by adding a BlinkingGlowAdorner to the element's
 * adorner layer. FindAndGlow first walks the visual tree under a root, depth first, to find the
 * first element of type T whose Tag equals the given tag, and then glows that element. With the
 * defaults of 2 Hz and 6 blinks, the glow lasts about 3 s.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace SimHub.Plugins.Styles
{
    public static class GlowHelper
    {
        public static void Glow(UIElement element, Color color, double frequencyHz = 2.0, int blinkCount = 6)
        {
            var adornerLayer = AdornerLayer.GetAdornerLayer(element);
            // There is no adorner layer when the element has no AdornerDecorator above it, for
            // example before it is in a window. In that case the call does nothing.
            if (adornerLayer == null)
                return;

            var glow = new BlinkingGlowAdorner(element, color, frequencyHz, blinkCount);
            adornerLayer.Add(glow);
        }


        public static void FindAndGlow<T>(DependencyObject root, object tag, Color color, double frequencyHz = 2.0, int blinkCount = 6)
    where T : FrameworkElement
        {
            // The root itself is never tested; only its visual descendants are.
            var element = FindDescendantByTag<T>(root, tag);
            if (element != null)
                Glow(element, color, frequencyHz, blinkCount);
        }
        /// <summary>
        /// The search is pre-order: each child is tested before its subtree. Equals(object, object)
        /// compares boxed values by value, and a null tag matches an element whose Tag is null.
        /// </summary>
        private static T FindDescendantByTag<T>(DependencyObject parent, object tag)
    where T : FrameworkElement
        {
            if (parent == null)
                return null;
            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                // Check if this child is T and has the required Tag
                if (child is T element && Equals(element.Tag, tag))
                {
                    return element;
                }

                // Recursively search children
                var result = FindDescendantByTag<T>(child, tag);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
    }
}
