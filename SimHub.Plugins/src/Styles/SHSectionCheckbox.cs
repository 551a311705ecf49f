/*
 * Adds an IsChecked flag to SHSection and gives the type its own default style. IsChecked defaults
 * to true and binds two-way by default, so a plain binding writes user changes back to its source.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    public class SHSectionCheckbox : SHSection
    {
        static SHSectionCheckbox()
        {
            // Registered here in the static constructor, which is why the readonly field below has
            // no initializer.
            IsCheckedProperty = DependencyProperty.Register("IsChecked",typeof(bool),typeof(SHSectionCheckbox),new FrameworkPropertyMetadata(true,FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SHSectionCheckbox), new FrameworkPropertyMetadata(typeof(SHSectionCheckbox)));
        }

        public static readonly DependencyProperty IsCheckedProperty;
        public  bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
    }
}
