using System.Windows;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Motion.Outputs.Dummy.UI
{
    /// <summary>
    /// Interaction logic for DummyStateUI.xaml
    /// </summary>
    public partial class DummyStateUI : SHMetroWindow
    {
        /// <summary>
        /// Opens the window that lets the user trigger simulated faults on a test output.
        /// </summary>
        public DummyStateUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds no state of its own and stays null until assigned.
        /// </summary>
        public DummyState DummyState
        {
            get { return (DummyState)GetValue(DummyStateProperty); }
            set { SetValue(DummyStateProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DummyState.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DummyStateProperty =
            DependencyProperty.Register("DummyState", typeof(DummyState), typeof(DummyStateUI), new PropertyMetadata(null));

        /// <summary>
        /// Must be set before either button is clicked, because both handlers call into it
        /// directly.
        /// </summary>
        public DummyOutput DummyOutput
        {
            get { return (DummyOutput)GetValue(DummyOutputProperty); }
            set { SetValue(DummyOutputProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DummyOutput.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DummyOutputProperty =
            DependencyProperty.Register("DummyOutput", typeof(DummyOutput), typeof(DummyStateUI), new PropertyMetadata(null));

        private void failuresimulate(object sender, RoutedEventArgs e)
        {
            DummyOutput.SimulateFailure();
        }

        private void notfoundsimulate(object sender, RoutedEventArgs e)
        {
            DummyOutput.SimulateNotFound();
        }
    }
}
