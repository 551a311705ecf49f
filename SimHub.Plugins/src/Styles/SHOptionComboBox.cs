/*
 * Adds a ComboBox subclass whose default style key is its own type, so a theme style can target
 * it; the option item class adds nothing to ComboBoxItem.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    public class SHOptionComboBox : ComboBox
    {
        static SHOptionComboBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SHOptionComboBox), new FrameworkPropertyMetadata(typeof(SHOptionComboBox)));
        }
    }

    public class SHOptionComboBoxOption : ComboBoxItem
    {

    }
}
