namespace LorvoTro
{
    /// <summary>
    /// A decoded Codemasters datagram or snapshot: the readers mark each one with the gear
    /// numbering the game uses (TelemetryReader sets it from its F1Gearing).
    /// </summary>
    public interface CMPacket
    {
        bool IsF1Gearing { get; set; }
    }

    /// <summary>
    /// The live store of an F1 reader: it holds the latest packet of each kind and says when
    /// enough kinds have arrived to build a snapshot.
    /// </summary>
    public interface ICMFIXXXTelemetryContainer
    {
        bool IsComplete();
    }

    /// <summary>
    /// The language of a track name; the name tables give English.
    /// </summary>
    public enum TrackNameType
    {
        English,
    }
}
