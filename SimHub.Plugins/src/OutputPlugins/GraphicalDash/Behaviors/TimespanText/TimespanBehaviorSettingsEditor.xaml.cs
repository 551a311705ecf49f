/*
 * Code-behind for the editor that TimespanBehavior.EditControl creates, with the behavior's
 * Settings as its DataContext.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText
{
    public partial class TimespanBehaviorSettingsEditor : UserControl
    {
        public TimespanBehaviorSettingsEditor()
        {
            InitializeComponent();
        }
    }
}
