/*
 * Pairs a DrawableItem with the name it is listed under in an item library.
 */
using MahApps.Metro.Controls;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class DrawableItemLibraryEntry
    {
        public DrawableItem Entry { get; set; }
        public string Name { get; set; }
    }

}
