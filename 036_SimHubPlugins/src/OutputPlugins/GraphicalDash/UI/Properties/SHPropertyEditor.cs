using SimHub.Plugins.UI;
using SimHub.Plugins.Styles;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TextItem;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DigitalTwoColors;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Progress;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Tacho;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Gear;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Widget;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Progress.Extras;
using System.Windows;
using System.Runtime.CompilerServices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.SequenceIcon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TextItem.Extras;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI.Properties
{
    /// <summary>
    /// A StackPanel with no behaviour of its own; editor content is added to it as children.
    /// </summary>
    public class SHPropertyEditor : System.Windows.Controls.StackPanel
    {
        public SHPropertyEditor()
        {

        }

    }

}
