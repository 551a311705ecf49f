namespace GameReaderCommon.UDP
{
    /// <summary>
    /// Marks a reader fed by UDP, so the host can offer its UDP activity; UDPTelemetryReaderBase
    /// implements it.
    /// </summary>
    public interface IUDPStatus
    {
    }
}
