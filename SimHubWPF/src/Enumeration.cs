using System;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText;

namespace SimHubWPF
{
    /// <summary>The values of the enums that the screens list by name (App.xaml's "Enumeration" resource).</summary>
    public class Enumeration
    {
        public Array TimeFormat => Enum.GetValues(typeof(TimeFormat));
    }
}
