// Stand-in for the dashboard item renderer, which is not in the repo: no file holds the item templates that draw
// each item (text, gauges, images ...), so the shown screen's items are only laid on a canvas, each with no look
// of its own. The renderer is not rebuilt.
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Draws the items of the screen shown by its DashHostRendering on a canvas.
    /// </summary>
    public class DashHostControlsRendering : ItemsControl
    {
        public Screen Screen
        {
            get { return (Screen)GetValue(ScreenProperty); }
            set { SetValue(ScreenProperty, value); }
        }

        public static readonly DependencyProperty ScreenProperty =
            DependencyProperty.Register("Screen", typeof(Screen), typeof(DashHostControlsRendering),
                new PropertyMetadata(null, (d, e) => ((DashHostControlsRendering)d).ItemsSource = ((Screen)e.NewValue)?.Items));

        static DashHostControlsRendering()
        {
            ItemsPanelProperty.OverrideMetadata(typeof(DashHostControlsRendering),
                new FrameworkPropertyMetadata(new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Canvas)))));
        }
    }
}
