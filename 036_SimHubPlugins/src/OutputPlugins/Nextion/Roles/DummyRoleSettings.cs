namespace SimHub.Plugins.OutputPlugins.Nextion.Roles
{
    using SimHub.Plugins.OutputPlugins.GraphicalDash.Config.WPF;

    /// <summary>
    /// Holds no settings; the constructor takes no arguments so the type can be created without any
    /// setup.
    /// </summary>
    public class DummyRoleSettings
    {
        public DummyRoleSettings()
        {
        }
    }
}
