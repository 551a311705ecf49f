/*
 * Control that shows the platform part of the simulated state dialog. It takes its data from a
 * SimulatedStateDialogModel dependency property that is null until a parent assigns or binds it.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Логика взаимодействия для SimulatedStateDialogPlatformControl.xaml
    /// </summary>
    public partial class SimulatedStateDialogPlatformControl : UserControl
    {
        /// <summary>
        /// The registration names the property with nameof, so renaming the CLR wrapper keeps the
        /// registered name in step.
        /// </summary>
        public static readonly DependencyProperty SimulatedStateDialogModelProperty = DependencyProperty.Register(nameof(SimulatedStateDialogModel), typeof(SimulatedStateDialogModel), typeof(SimulatedStateDialogPlatformControl), new PropertyMetadata(null));

        public SimulatedStateDialogPlatformControl()
        {
            InitializeComponent();
        }

        public SimulatedStateDialogModel SimulatedStateDialogModel
        {
            get => (SimulatedStateDialogModel)GetValue(SimulatedStateDialogModelProperty);
            set => SetValue(SimulatedStateDialogModelProperty, value);
        }
    }
}
