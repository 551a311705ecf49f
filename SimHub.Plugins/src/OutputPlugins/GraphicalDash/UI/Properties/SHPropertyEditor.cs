/*
 * A StackPanel subclass with an empty constructor that adds no behaviour to the panel.
 */
using SimHub.Plugins.UI;
using SimHub.Plugins.Styles;
using System.Windows;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI.Properties
{
    public class SHPropertyEditor : System.Windows.Controls.StackPanel
    {
        public SHPropertyEditor()
        {

        }

    }

}
