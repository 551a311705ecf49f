/*
 * Holds the formula variables in a get-only observable list that raises change events when edited.
 */
using System.Collections.ObjectModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models {
    public class VariablesContainer {
        public ObservableCollection<DashboardFormulaVariable> DashboardVariables { get; } = new ObservableCollection<DashboardFormulaVariable>();
    }
}
