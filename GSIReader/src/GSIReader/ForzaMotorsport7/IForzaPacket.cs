namespace GSIReader.ForzaMotorsport7
{
    /// <summary>
    /// Lets one manager handle each Forza game's layout by exposing the shared Common and Dash
    /// parts.
    /// </summary>
    public interface IForzaPacket
    {
        ForzaPacket GetCommon();

        Dash GetDash();
    }
}
