/*
 * Code-behind for the editing control that TriggerDashActionBehavior shows with its
 * DashActionSettings as the data context.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Buttons
{
    /// <summary>
    /// Logica di interazione per DashActionEditor.xaml
    /// </summary>
    public partial class DashActionEditor : UserControl
    {
        public DashActionEditor()
        {
            InitializeComponent();
        }
    }
}
