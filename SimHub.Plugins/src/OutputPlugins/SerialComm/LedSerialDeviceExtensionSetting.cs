namespace SimHub.Plugins.OutputPlugins.SerialComm
{
    /// <summary>
    /// The custom serial messages a standard serial device definition carries (LedsStandardSerialProtocol.CustomSerialsCommands).
    /// Its callers only create and pass it on; what a message holds is not shown by any file.
    /// </summary>
    public class LedSerialDeviceExtensionSetting : CustomSerialSettingsBase
    {
    }
}
