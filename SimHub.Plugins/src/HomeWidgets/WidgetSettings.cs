/*
 * Holds the widget containers in an observable collection that is created once and never replaced.
 */
using System.Collections.ObjectModel;

namespace SimHub.Plugins.HomeWidgets
{
    public class WidgetSettings
    {
        public ObservableCollection<WidgetContainer> Containers { get; } = new ObservableCollection<WidgetContainer>();
    }
}
