
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText.Imp;

/// <summary>
/// Adds nothing to TimespanBehaviorBase; all its behaviour is inherited.
/// </summary>
public class LapTime : TimespanBehaviorBase
{
}
