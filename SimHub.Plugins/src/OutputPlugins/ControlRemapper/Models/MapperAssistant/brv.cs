// Written for the mapper assistant: the shared change notices that AxisMappingModel
// raises (one per property, named as the property); no file declared them.
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models.MapperAssistant
{
    /// <summary>
    /// One shared event args object per property name, so raising a change allocates nothing. Each
    /// string must equal the property name it announces exactly, because bindings match on that
    /// name. A misspelt string raises no error; it just leaves the bindings of that property stale.
    /// Add new names in alphabetical order, as the list keeps them.
    /// </summary>
    internal static class brv
    {
        internal static readonly PropertyChangedEventArgs AveragingWeight = new PropertyChangedEventArgs("AveragingWeight");
        internal static readonly PropertyChangedEventArgs CombinationMode = new PropertyChangedEventArgs("CombinationMode");
        internal static readonly PropertyChangedEventArgs ControllerSourceMapping = new PropertyChangedEventArgs("ControllerSourceMapping");
        internal static readonly PropertyChangedEventArgs CorrectedValue = new PropertyChangedEventArgs("CorrectedValue");
        internal static readonly PropertyChangedEventArgs HasCorrection = new PropertyChangedEventArgs("HasCorrection");
        internal static readonly PropertyChangedEventArgs IsBound = new PropertyChangedEventArgs("IsBound");
        internal static readonly PropertyChangedEventArgs MaxValue = new PropertyChangedEventArgs("MaxValue");
        internal static readonly PropertyChangedEventArgs MinValue = new PropertyChangedEventArgs("MinValue");
        internal static readonly PropertyChangedEventArgs Movement = new PropertyChangedEventArgs("Movement");
        internal static readonly PropertyChangedEventArgs Owner = new PropertyChangedEventArgs("Owner");
        internal static readonly PropertyChangedEventArgs SourceAxis = new PropertyChangedEventArgs("SourceAxis");
        internal static readonly PropertyChangedEventArgs SourceAxisState = new PropertyChangedEventArgs("SourceAxisState");
        internal static readonly PropertyChangedEventArgs SplineFilter = new PropertyChangedEventArgs("SplineFilter");
        internal static readonly PropertyChangedEventArgs SumWeight = new PropertyChangedEventArgs("SumWeight");
        internal static readonly PropertyChangedEventArgs TargetAxisMap = new PropertyChangedEventArgs("TargetAxisMap");
        internal static readonly PropertyChangedEventArgs UseSplineFilter = new PropertyChangedEventArgs("UseSplineFilter");
        internal static readonly PropertyChangedEventArgs Value = new PropertyChangedEventArgs("Value");
        internal static readonly PropertyChangedEventArgs Weight = new PropertyChangedEventArgs("Weight");
    }
}
