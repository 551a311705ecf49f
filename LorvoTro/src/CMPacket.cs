namespace LorvoTro
{
    /// <summary>
    /// A decoded Codemasters datagram or snapshot: the readers mark each one with the gear
    /// numbering the game uses (TelemetryReader sets it from its F1Gearing).
    /// </summary>
    public interface CMPacket : CMPacketBase
    {
        bool IsF1Gearing { get; set; }
    }

    /// <summary>
    /// A decoded datagram that carries per-wheel suspension velocity and wheel speed (m/s), read
    /// by the feedback of its manager.
    /// </summary>
    public interface CMPacketBase
    {
        float sSuspensionVelocityFrontLeft { get; }
        float sSuspensionVelocityFrontRight { get; }
        float sSuspensionVelocityRearLeft { get; }
        float sSuspensionVelocityRearRight { get; }
        float sWheelSpeedFrontLeft { get; }
        float sWheelSpeedFrontRight { get; }
        float sWheelSpeedRearLeft { get; }
        float sWheelSpeedRearRight { get; }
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
