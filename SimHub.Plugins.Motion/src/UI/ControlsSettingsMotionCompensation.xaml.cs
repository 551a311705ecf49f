/*
 * Code-behind for a user control whose only state is a bindable FilterItem dependency property, so
 * a parent can pass it a motion compensation filter; the constructor only loads the XAML.
 */
using System.Windows.Controls;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Logica di interazione per ControlsSettingsMotionCompensation.xaml
    /// </summary>
    public partial class ControlsSettingsMotionCompensation : UserControl
    {
        /// <summary>
        /// Registered without a default value, so FilterItem is null until a parent sets or binds
        /// it.
        /// </summary>
        public static readonly System.Windows.DependencyProperty FilterItemProperty =
        System.Windows.DependencyProperty.Register(nameof(FilterItem), typeof(FilterItem), typeof(ControlsSettingsMotionCompensation),
            new System.Windows.PropertyMetadata());

        public ControlsSettingsMotionCompensation()
        {
            InitializeComponent();
        }

        public FilterItem FilterItem
        {
            get => (FilterItem)GetValue(FilterItemProperty);
            set => SetValue(FilterItemProperty, value);
        }
    }
}
