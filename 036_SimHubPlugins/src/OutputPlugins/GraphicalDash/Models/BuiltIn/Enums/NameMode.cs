namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Enums
{
    public enum NameMode
    {
        Full,
        Initials,
        ShortName
    }
}
