/*
 * Declares four attached properties that any WPF element can carry: two strings defaulting to
 * empty and two flags defaulting to false. Each has the static Get/Set pair WPF looks for, so it
 * can be set in XAML as Loc.Name. The class stores nothing itself and only reads or writes the
 * value held on the element passed in.
 */
using System.Windows;

namespace WelraLix
{
    public class Loc : DependencyObject
    {
        /// <summary>
        /// Registering with typeof(Loc) as owner gives the XAML name Loc.LocNs. The metadata
        /// default means an element that never set it reads back an empty string, not null.
        /// </summary>
        public static readonly DependencyProperty LocNsProperty =
            DependencyProperty.RegisterAttached("LocNs", typeof(string), typeof(Loc), new PropertyMetadata(""));

        public static string GetLocNs(DependencyObject d)
        {
            // The cast relies on the registration type, which makes SetValue reject non-string
            // values.
            return (string)d.GetValue(LocNsProperty);
        }

        public static void SetLocNs(DependencyObject d, string value)
        {
            d.SetValue(LocNsProperty, value);
        }



        public static readonly DependencyProperty LocDisableProperty =
            DependencyProperty.RegisterAttached("LocDisable", typeof(string), typeof(Loc), new PropertyMetadata(""));

        public static string GetLocDisable(DependencyObject d)
        {
            return (string)d.GetValue(LocDisableProperty);
        }

        public static void SetLocDisable(DependencyObject d, string value)
        {
            d.SetValue(LocDisableProperty, value);
        }



        /// <summary>
        /// Reading this flag on an element that never set it gives false from the metadata default.
        /// </summary>
        public static readonly DependencyProperty LocOptInProperty =
            DependencyProperty.RegisterAttached("LocOptIn", typeof(bool), typeof(Loc), new PropertyMetadata(false));

        public static bool GetLocOptIn(DependencyObject d)
        {
            return (bool)d.GetValue(LocOptInProperty);
        }

        public static void SetLocOptIn(DependencyObject d, bool value)
        {
            d.SetValue(LocOptInProperty, value);
        }



        public static readonly DependencyProperty LocOptOutProperty =
            DependencyProperty.RegisterAttached("LocOptOut", typeof(bool), typeof(Loc), new PropertyMetadata(false));

        public static bool GetLocOptOut(DependencyObject d)
        {
            return (bool)d.GetValue(LocOptOutProperty);
        }

        public static void SetLocOptOut(DependencyObject d, bool value)
        {
            d.SetValue(LocOptOutProperty, value);
        }
    }
}
