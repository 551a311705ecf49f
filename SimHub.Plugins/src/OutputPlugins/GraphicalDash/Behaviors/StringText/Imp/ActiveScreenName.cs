/*
 * Text behavior, always reported active, that shows the name of the screen currently selected on
 * the dashboard that owns the bound item.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.StringText.Imp;

public class ActiveScreenName : StringBehaviorBase
{
    public ActiveScreenName() : base("Dashboard", "Active screen name", string.Empty, null)
    {
    }

    public override bool IsActive(GameData data)
    {
        return true;
    }

    public override string GetDesignerText()
    {
        return "Screen name";
    }

    public override string GetValue(GameData data)
    {
        // This override replaces the null provider given to the base. It returns null when the
        // target is not a GDashItemBindingBase or when no screen is selected.
        return (TargetItem as GDashItemBindingBase)?.Owner.SelectedScreen?.Name;
    }
}
