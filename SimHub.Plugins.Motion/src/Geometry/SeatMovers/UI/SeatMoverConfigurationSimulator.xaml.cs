/*
 * WPF control holding an ISeatMoverSettings instance in a dependency property, which defaults to
 * null, so that its markup can bind to those settings.
 */
using SimHub.Plugins.Motion.Geometry.SeatMovers;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Geometry.Common.SeatMovers;

namespace SimHub.Plugins.Motion.Geometry.SeatMovers.UI
{
    public partial class SeatMoverConfigurationSimulator : UserControl
    {
        public static readonly DependencyProperty SeatMoverSettingsProperty = DependencyProperty.Register("SeatMoverSettings", typeof(ISeatMoverSettings), typeof(SeatMoverConfigurationSimulator), new PropertyMetadata(null));

        public ISeatMoverSettings SeatMoverSettings
        {
            get { return (ISeatMoverSettings)GetValue(SeatMoverSettingsProperty); }
            set { SetValue(SeatMoverSettingsProperty, value); }
        }

        public SeatMoverConfigurationSimulator()
        {
            InitializeComponent();
        }
    }
}
