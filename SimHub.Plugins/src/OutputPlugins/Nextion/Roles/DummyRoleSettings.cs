/*
 * Empty settings type: no members, and a constructor that does nothing.
 */
namespace SimHub.Plugins.OutputPlugins.Nextion.Roles
{

    public class DummyRoleSettings
    {
        public DummyRoleSettings()
        {
        }
    }
}
