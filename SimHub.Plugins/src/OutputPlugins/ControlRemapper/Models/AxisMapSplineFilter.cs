/*
 * Adds generated property-change notification to SplineFilter without adding behaviour.
 */
using SimHub.Plugins.GenericResponseFilters;
using LiteDB;
using Newtonsoft.Json;
using PropertyChanged;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    [AddINotifyPropertyChangedInterface]
    public class AxisMapSplineFilter : SplineFilter
    {
        public AxisMapSplineFilter()
        {

        }
    }
}
