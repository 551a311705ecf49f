using System.Windows.Controls;

// Editor screens that the effects name and that have no file of their own: plain controls
// showing the effect they edit (their DataContext).
namespace SimHub.Plugins.DataPlugins.RGBDriver.UI.Containers
{
    public class StaticColorContainerEditor : UserControl { }

    public class GearContainerEditor : UserControl { }

    public class SpeedLimiterAnimationEditor : UserControl { }
}

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI.Group
{
    public class ScrollGroup : UserControl { }

    public class BreathGroup : UserControl { }

    public class CarStartedGroup : UserControl { }

    public class PatternGroup : UserControl { }
}
