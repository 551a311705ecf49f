/*
 * Code-behind for a WPF user control that exposes one bindable value, an
 * AutoMotionStateAxisSettings object, for its XAML markup to display or edit.
 */
using System.Windows.Controls;
using System.Windows;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.UI.AutoMotion
{
    /// <summary>
    /// Interaction logic for AutoMotionAxis.xaml
    /// </summary>
    public partial class AutoMotionAxis : UserControl
    {
        /// <summary>
        /// Registered with a null default, so until a binding or caller sets it the control has no
        /// settings object and the property wrapper returns null.
        /// </summary>
        public static readonly DependencyProperty AutoMotionStateAxisSettingsProperty = DependencyProperty.Register(nameof(AutoMotionStateAxisSettings),
            typeof(AutoMotionStateAxisSettings), typeof(AutoMotionAxis), new PropertyMetadata(null));

        public AutoMotionAxis()
        {
            InitializeComponent();
        }

        public AutoMotionStateAxisSettings AutoMotionStateAxisSettings
        {
            get { return (AutoMotionStateAxisSettings)GetValue(AutoMotionStateAxisSettingsProperty); }
            set { SetValue(AutoMotionStateAxisSettingsProperty, value); }
        }

    }
}
