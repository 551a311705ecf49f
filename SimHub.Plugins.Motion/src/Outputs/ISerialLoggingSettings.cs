namespace SimHub.Plugins.Motion.Outputs
{
    /// <summary>
    /// Serial output settings whose port can log the data it sends (SerialOutputBase opens the port with EnableDataLogging).
    /// Written from its callers (SerialOutputBase, the generic serial outputs' settings).
    /// </summary>
    public interface ILoggableSerialPortSettings : ILoggableOutputSettings
    {
    }

    /// <summary>
    /// Serial output settings of controllers whose data logging is a debugging aid (SMC3 V2, DMover, Telvatra).
    /// Written from its callers.
    /// </summary>
    public interface IDebugLoggableSerialPortSettings : ILoggableSerialPortSettings
    {
    }
}
