// Written for SimHub.Plugins: the field list that CustomSupportedGameManagerConfigurationUI.xaml shows for a
// telemetry definition (its DataContext); no file declared it.
using System.Windows.Controls;
using System.Windows.Data;

namespace SimHub.Plugins.ExternalSims
{
    /// <summary>
    /// Lists and edits the fields of the TelemetryDefinition given as DataContext.
    /// </summary>
    public class ExternalSimFieldControl : UserControl
    {
        public ExternalSimFieldControl()
        {
            var grid = new DataGrid { AutoGenerateColumns = true };
            grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(TelemetryDefinition.Fields)));
            Content = grid;
        }
    }
}
