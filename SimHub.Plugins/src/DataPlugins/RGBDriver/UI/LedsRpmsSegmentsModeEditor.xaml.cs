/*
 * UserControl that loads its XAML layout and exposes a bindable RPMSegmentsContainer property. It
 * has no code beyond that.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers;
using SimHub.Plugins.UI;

using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour LedsRpmsSegmentsModeEditor.xaml
    /// </summary>
    public partial class LedsRpmsSegmentsModeEditor : UserControl
    {
        /// <summary>
        /// Registered with a null default and no change callback, so setting it only updates the
        /// bindings that read it.
        /// </summary>
        public static readonly DependencyProperty RPMSegmentsContainerProperty = DependencyProperty.Register("RPMSegmentsContainer", typeof(RPMSegmentsContainer), typeof(LedsRpmsSegmentsModeEditor), new PropertyMetadata(null));
        public RPMSegmentsContainer RPMSegmentsContainer
        {
            get { return (RPMSegmentsContainer)GetValue(RPMSegmentsContainerProperty); }
            set { SetValue(RPMSegmentsContainerProperty, value); }
        }

        public LedsRpmsSegmentsModeEditor()
        {
            InitializeComponent();
        }
    }
}
