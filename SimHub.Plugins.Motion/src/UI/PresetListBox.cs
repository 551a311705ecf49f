/*
 * Empty ListBox subclass that adds no members or behavior beyond ListBox.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI
{
    public class PresetListBox : ListBox
    {
    }
}
