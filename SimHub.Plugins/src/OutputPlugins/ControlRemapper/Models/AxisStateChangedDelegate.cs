/*
 * Callback signature reporting which axis changed and how it moved.
 */
namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public delegate void AxisStateChangedDelegate(Axis axisName, Movement movement);
}
