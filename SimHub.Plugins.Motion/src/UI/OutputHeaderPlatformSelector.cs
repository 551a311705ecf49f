/*
 * Header control derived from OutputHeaderBase that exposes one bool dependency property, false by
 * default, and points its default style key at its own type so its own theme style applies.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI
{
    public class OutputHeaderPlatformSelector : OutputHeaderBase
    {
        public static readonly DependencyProperty EnablePLatformSelectorProperty;
        static OutputHeaderPlatformSelector()
        {
            // Assigned in the static constructor, so registration runs once, before any instance
            // exists.
            EnablePLatformSelectorProperty = DependencyProperty.Register("EnablePLatformSelector", typeof(bool), typeof(OutputHeaderPlatformSelector), new PropertyMetadata(false));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OutputHeaderPlatformSelector), new FrameworkPropertyMetadata(typeof(OutputHeaderPlatformSelector)));
        }
        public bool EnablePLatformSelector { get { return (bool)GetValue(EnablePLatformSelectorProperty); } set { SetValue(EnablePLatformSelectorProperty, value); } }
    }
}
