/*
 * Header toolbar derived from OutputHeaderBase with three bool dependency properties, all false by
 * default. They are named for the manual control button, the settings button and a compact layout.
 * Its static constructor registers them and points the default style key at this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI
{
    public class OutputHeaderToolbar : OutputHeaderBase
    {
        public static readonly DependencyProperty ShowManualControlButtonProperty;
        public static readonly DependencyProperty ShowSettingsButtonProperty;
        public static readonly DependencyProperty CompactProperty;
        static OutputHeaderToolbar()
        {
            ShowManualControlButtonProperty = DependencyProperty.Register("ShowManualControlButton", typeof(bool), typeof(OutputHeaderToolbar), new PropertyMetadata(false));
            ShowSettingsButtonProperty = DependencyProperty.Register("ShowSettingsButton", typeof(bool), typeof(OutputHeaderToolbar), new PropertyMetadata(false));
            CompactProperty = DependencyProperty.Register("Compact", typeof(bool), typeof(OutputHeaderToolbar), new PropertyMetadata(false));
            // Without this override the control would keep the inherited style key and would not
            // pick up a template keyed to this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OutputHeaderToolbar), new FrameworkPropertyMetadata(typeof(OutputHeaderToolbar)));
        }
        /// <summary>
        /// These wrappers only call GetValue and SetValue. Bindings and styles set the property
        /// directly, so logic added to a setter would not run for those values.
        /// </summary>
        public bool ShowManualControlButton { get { return (bool)GetValue(ShowManualControlButtonProperty); } set { SetValue(ShowManualControlButtonProperty, value); } }
        public bool ShowSettingsButton { get { return (bool)GetValue(ShowSettingsButtonProperty); } set { SetValue(ShowSettingsButtonProperty, value); } }
        public bool Compact { get { return (bool)GetValue(CompactProperty); } set { SetValue(CompactProperty, value); } }
    }
}
