/*
 * Kinds of screen part; Unknown is 0 and therefore the default value.
 */
namespace SimHub.Plugins.OutputPlugins.Dash
{
    public enum ScreenPartMode
    {
        Unknown,
        Text,
        Expression,
        LineReturn,
        Formula,
    }
}
