/*
 * Marks built-in items that have a Category; Browsable(false) keeps that property out of property
 * grids.
 */
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public interface IBuiltIn
    {
        [Browsable(false)]
        string Category { get;}
    }
}
