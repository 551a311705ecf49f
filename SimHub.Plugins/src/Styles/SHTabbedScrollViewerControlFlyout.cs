using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    /// <summary>
    /// Side panel stacked over an SHTabbedScrollViewerControl page (see its CurrentFlyouts).
    /// </summary>
    public class SHTabbedScrollViewerControlFlyout : ContentControl
    {
        static SHTabbedScrollViewerControlFlyout()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SHTabbedScrollViewerControlFlyout), new FrameworkPropertyMetadata(typeof(SHTabbedScrollViewerControlFlyout)));
        }
    }
}
