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
        Error,
        // The output statuses that the vJoy and bridge outputs report.
        Configured,
        Unconfigured,
        Connected,
        Polling
    }
}
