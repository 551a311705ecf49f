/// <summary>
/// Interaction logic for DashControlsControl.xaml
/// </summary>
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using System.Windows;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Windows
{
    public partial class DashControlsControl
    {
        public DashControlsControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Registers ActionBindingParameters as a WPF dependency property with a null default, so
        /// bindings and styles can set it. The CLR wrapper below only forwards to GetValue and
        /// SetValue, so bindings bypass any logic placed in it.
        /// </summary>
        public static readonly DependencyProperty ActionBindingParametersProperty = DependencyProperty.Register("ActionBindingParameters", typeof(ActionBindingParameters), typeof(DashControlsControl), new PropertyMetadata(null));

        public ActionBindingParameters ActionBindingParameters
        {
            get { return (ActionBindingParameters)GetValue(ActionBindingParametersProperty); }
            set { SetValue(ActionBindingParametersProperty, value); }
        }
    }
}
