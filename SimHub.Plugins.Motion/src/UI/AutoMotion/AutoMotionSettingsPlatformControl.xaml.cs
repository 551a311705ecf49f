/*
 * Code-behind for a WPF user control whose only added state is a SimulatedStateDialogModel held in
 * a dependency property, so the surrounding markup can bind one into it.
 */
using System.Windows.Controls;
using System.Windows;

namespace SimHub.Plugins.Motion.UI.AutoMotion
{
    /// <summary>
    /// Interaction logic for AutoMotionSettingsPlatformControl.xaml
    /// </summary>
    public partial class AutoMotionSettingsPlatformControl : UserControl
    {
        /// <summary>
        /// Null by default; the CLR property below only wraps GetValue and SetValue, so values set
        /// through XAML bindings and through code stay in one place.
        /// </summary>
        public static readonly DependencyProperty SimulatedStateDialogModelProperty = DependencyProperty.Register(nameof(SimulatedStateDialogModel),
    typeof(SimulatedStateDialogModel), typeof(AutoMotionSettingsPlatformControl), new PropertyMetadata(null));

        public AutoMotionSettingsPlatformControl()
        {
            InitializeComponent();
        }

        public SimulatedStateDialogModel SimulatedStateDialogModel
        {
            get { return (SimulatedStateDialogModel)GetValue(SimulatedStateDialogModelProperty); }
            set { SetValue(SimulatedStateDialogModelProperty, value); }
        }

    }
}
