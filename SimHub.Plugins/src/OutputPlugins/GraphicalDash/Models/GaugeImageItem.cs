/*
 * Obsolete empty subclass of GaugeNeedleItem that adds nothing.
 */
using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    [Obsolete]
    public class GaugeImageItem : GaugeNeedleItem
    {
    }
}
