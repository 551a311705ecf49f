/*
 * Code-behind for a seat settings panel that exposes a single bindable SeatMoverSettings
 * dependency property and holds no other logic.
 */
using SimHub.Plugins.Motion.Geometry.Common.SeatMovers;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.SeatMovers.UI
{
    /// <summary>
    /// Interaction logic for SeatSettingsUI.xaml
    /// </summary>
    public partial class SeatSettingsUI : UserControl
    {
        /// <summary>
        /// Typed as the interface, so any ISeatMoverSettings implementation can be assigned. The
        /// default is null.
        /// </summary>
        public static readonly DependencyProperty SeatMoverSettingsProperty = DependencyProperty.Register(
            nameof(SeatMoverSettings),
            typeof(ISeatMoverSettings),
            typeof(SeatSettingsUI),
            new PropertyMetadata(default(ISeatMoverSettings)));

        public SeatSettingsUI()
        {
            InitializeComponent();
        }

        public ISeatMoverSettings SeatMoverSettings
        {
            get => (ISeatMoverSettings)GetValue(SeatMoverSettingsProperty);
            set => SetValue(SeatMoverSettingsProperty, value);
        }
    }
}
