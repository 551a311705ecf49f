/*
 * Output targets: disabled, vJoy, bridge, or Dummy.
 */
namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public enum OutputMode
    {
        Disabled,
        VJoy,
        Bridge,
        Dummy
    }
}
