/*
 * Binds StaticDisplay to TextScreen and adds no members of its own.
 */
namespace SimHub.Plugins.OutputPlugins.Dash;

public class StaticScreen : StaticDisplay<TextScreen>
{
    public StaticScreen() : base()
    {
    }
}
