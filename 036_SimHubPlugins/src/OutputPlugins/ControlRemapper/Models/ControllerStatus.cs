namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    /// <summary>
    /// State of a remapped controller. None is the default value.
    /// </summary>
    public enum ControllerStatus
    {
        None,
        Unplugged,
        Acquired,
        Disabled,
        Error
    }
}
