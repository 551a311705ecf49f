/*
 * Declares five kinds of screen part; Unknown is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.Dash
{
    public enum ScreenPartMode
    {
        Unknown,
        Text,
        Expression,
        LineReturn,
        Formula
    }
}
