/*
 * Built-in items expose a Category, hidden from property grids by Browsable(false).
 */
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public interface IBuiltIn
    {
        [Browsable(false)]
        string Category { get; }
    }

}
