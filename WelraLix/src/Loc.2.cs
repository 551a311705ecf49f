/*
 * Declares two attached string properties, LocNs and LocDisable, that XAML can set on any element,
 * each defaulting to an empty string.
 */
using System.Windows;

namespace WelraLix
{
    public class Loc : DependencyObject
    {
        public static readonly DependencyProperty LocNsProperty =
            DependencyProperty.RegisterAttached("LocNs", typeof(string), typeof(Loc), new PropertyMetadata(""));

        public static readonly DependencyProperty LocDisableProperty =
            DependencyProperty.RegisterAttached("LocDisable", typeof(string), typeof(Loc), new PropertyMetadata(""));

        /// <summary>
        /// WPF finds attached properties through these static Get and Set pairs, so they must keep
        /// these names and signatures.
        /// </summary>
        public static string GetLocNs(DependencyObject d)
        {
            return (string)d.GetValue(LocNsProperty);
        }

        public static void SetLocNs(DependencyObject d, string value)
        {
            d.SetValue(LocNsProperty, value);
        }

        public static string GetLocDisable(DependencyObject d)
        {
            return (string)d.GetValue(LocDisableProperty);
        }

        public static void SetLocDisable(DependencyObject d, string value)
        {
            d.SetValue(LocDisableProperty, value);
        }
    }
}
