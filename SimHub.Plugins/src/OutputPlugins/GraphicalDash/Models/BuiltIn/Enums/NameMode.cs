/*
 * Name display forms, full, initials or short; Full is 0, the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Enums
{
    public enum NameMode
    {
        Full,
        Initials,
        ShortName
    }
}
