/*
 * Gives a Panel one margin for all its children through an attached Margin property. Setting the
 * property hooks the panel's Loaded event. On load, the panel's current Margin value is copied
 * onto each child that is a FrameworkElement, unless that child sets the attached Ignore property
 * to true. The copy runs only when Loaded fires, so children added afterwards keep their own
 * margin.
 */
using System.Windows;
using System.Windows.Controls;

namespace TaltaZa.WPF.Behaviors
{
    public class MarginSetter
    {
        /// <summary>
        /// Defaults to a zero Thickness; the callback only does anything when the value changes on
        /// a Panel.
        /// </summary>
        public static readonly DependencyProperty MarginProperty =
        DependencyProperty.RegisterAttached("Margin", typeof(Thickness), typeof(MarginSetter),
                                            new UIPropertyMetadata(new Thickness(),
                                                                   new PropertyChangedCallback(MarginChangedCallback)));

        public static readonly DependencyProperty IgnoreProperty =
        DependencyProperty.RegisterAttached("Ignore", typeof(bool), typeof(MarginSetter),
                                            new UIPropertyMetadata(false,
                                                                   new PropertyChangedCallback(IgnoreChangedCallback)));
        public static Thickness GetMargin(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(MarginProperty);
        }

        public static void SetMargin(DependencyObject obj, Thickness value)
        {
            obj.SetValue(MarginProperty, value);
        }

        public static bool GetIgnore(DependencyObject obj) 
        {
            return (bool)obj.GetValue(IgnoreProperty);
        }

        public static void SetIgnore(DependencyObject obj, bool value) 
        {
            obj.SetValue(IgnoreProperty, value);
        }

        public static void MarginChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            Panel panel = sender as Panel;
            // Owners that are not panels are ignored, so the property has no effect on other
            // elements.
            if (panel == null)
                return;

            // The margin is applied later, in the Loaded handler, which reads it back from the
            // panel, so the value current at load time is the one used.
            panel.Loaded += panel_Loaded;
        }

        public static void IgnoreChangedCallback(object sender, DependencyPropertyChangedEventArgs e) 
        {}

        private static void panel_Loaded(object sender, RoutedEventArgs e)
        {
            Panel panel = sender as Panel;

            foreach (var it in panel.Children)
            {
                FrameworkElement child = it as FrameworkElement;
                // Children that are not a FrameworkElement have no Margin and are skipped.
                if (child != null && !GetIgnore(child))
                    child.Margin = GetMargin(panel);
            }
        }
    }
}
