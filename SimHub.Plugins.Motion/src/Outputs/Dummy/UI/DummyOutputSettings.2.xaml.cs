using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Motion.Outputs.Dummy.UI
{
    /// <summary>
    /// Interaction logic for DummyOutputSettings.xaml
    /// </summary>
    public partial class DummyOutputSettings : UserControl
    {
        public DummyOutputSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Dependency property so the XAML can bind to the output; it stays null until the owner
        /// assigns it.
        /// </summary>
        public DummyOutput Output
        {
            get { return (DummyOutput)GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Output.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty OutputProperty =
            DependencyProperty.Register("Output", typeof(DummyOutput), typeof(DummyOutputSettings), new PropertyMetadata(null));
    }
}
