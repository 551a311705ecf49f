using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.ChartingWindow {
    /// <summary>
    /// Template a chart with the correct template for the underlying type
    /// </summary>
    internal class ChartPanesTemplateSelector : DataTemplateSelector {
        public DataTemplate SimplePlotTemplate { get; set; }

        /// <summary>
        /// Only SimplePlotViewModel has a dedicated template; other items use the default
        /// selection.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            if (item is SimplePlotViewModel) {
                return SimplePlotTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
