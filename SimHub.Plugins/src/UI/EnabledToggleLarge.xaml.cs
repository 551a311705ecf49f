/*
 * User control with a single boolean IsChecked dependency property that its XAML markup displays
 * and toggles.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// Interaction logic for EnabledToggleLarge.xaml
    /// </summary>
    public partial class EnabledToggleLarge : UserControl
    {
        /// <summary>
        /// Defaults to false and binds two-way by default, so a plain binding writes the toggled
        /// state back to its source without Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(EnabledToggleLarge), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public EnabledToggleLarge()
        {
            InitializeComponent();
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }
    }
}
