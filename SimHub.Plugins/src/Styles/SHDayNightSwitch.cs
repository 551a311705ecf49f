/*
 * Two controls reflect the IsNightMode flag of the shared BrightnessConfiguration.Configuration
 * instance: a CheckBox-based toggle bound through IsChecked, and a non-interactive control bound
 * through its own IsNight property. Each constructor creates its own binding with that instance as
 * Source, and each static constructor points the default style key at its own type so its look
 * comes from a theme style.
 */
using SimHub.Plugins.BrightnessControl;
using SimHub.Plugins.Styles;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    /// <summary>
    /// A specialized toggle button for Day/Night mode.
    /// Automatically binds to <see cref="BrightnessControl.BrightnessConfiguration.IsNightMode"/>.
    /// </summary>
    public class SHDayNightToggle : CheckBox
    {
        static SHDayNightToggle()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SHDayNightToggle), new FrameworkPropertyMetadata(typeof(SHDayNightToggle)));
        }

        public SHDayNightToggle()
        {
            // ToggleButton.IsChecked binds two-way by default, so clicking the toggle writes the
            // new state back into the shared configuration object.
            var binding = new System.Windows.Data.Binding(nameof(BrightnessConfiguration.IsNightMode))
            {
                Source = BrightnessConfiguration.Configuration
            };
            this.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, binding);
        }
    }

    /// <summary>
    /// A non-interactive indicator for the Day/Night state.
    /// Automatically updates when <see cref="BrightnessControl.BrightnessConfiguration.IsNightMode"/> changes.
    /// </summary>
    public class SHDayNightIndicator : Control
    {
        /// <summary>
        /// Registered with plain PropertyMetadata, so bindings onto IsNight default to one-way; its
        /// value comes from the constructor's binding.
        /// </summary>
        public static readonly DependencyProperty IsNightProperty =
            DependencyProperty.Register(nameof(IsNight), typeof(bool), typeof(SHDayNightIndicator), new PropertyMetadata(false));

        public bool IsNight
        {
            get => (bool)GetValue(IsNightProperty);
            // A local SetValue through this setter would replace the binding set in the
            // constructor and stop following the configuration.
            protected set => SetValue(IsNightProperty, value);
        }

        static SHDayNightIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SHDayNightIndicator), new FrameworkPropertyMetadata(typeof(SHDayNightIndicator)));
        }

        public SHDayNightIndicator()
        {
            var binding = new System.Windows.Data.Binding(nameof(BrightnessConfiguration.IsNightMode))
            {
                Source = BrightnessConfiguration.Configuration
            };
            this.SetBinding(IsNightProperty, binding);
        }
    }
}
