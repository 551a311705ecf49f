/*
 * Binary telemetry header whose 16 fields sit back to back, with no padding, in 55 bytes. Identity
 * comes first, through the two signatures, the layout versions and the emitter id. Packet
 * numbering, session state flags, session time and finally the discontinuity counter at bytes 51
 * to 54 follow. Each field's FieldFormat attribute gives a display name, a description and a
 * BinaryDataType that matches the declared C# type.
 */
using System.Runtime.InteropServices;

using SimHub.Plugins.ExternalSims.Fields.StandardFields;

namespace SimHub.Plugins.ExternalSims.Fields
{
    /// <summary>
    /// Sequential layout with Pack = 1 keeps the declared order and drops alignment padding, so
    /// EmitterInstanceId starts at 4+4+2+2 = 12 instead of 16; moving or inserting any field shifts
    /// every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TelemetryHeader
    {
        /// <summary>
        /// Bytes 0 to 3; TelemetrySignature takes 4 to 7.
        /// </summary>
        [FieldFormat("Game signature", "Stable identity of the game. Must match the definition GameSignature.", BinaryDataType.UInt32)]
        public uint GameSignature;

        [FieldFormat("Telemetry signature", "Schema/protocol identity (includes game identity and telemetry layout). Must match the expected signature.", BinaryDataType.UInt32)]
        public uint TelemetrySignature;

        /// <summary>
        /// Bytes 8 to 9, with the minor version at 10 to 11; since minor changes only append
        /// fields, a reader built for a lower minor can still parse its known prefix.
        /// </summary>
        [FieldFormat("Major layout version", "Increment at every breaking change (Fields removal, fields reordering).", BinaryDataType.UInt16)]
        public ushort LayoutMajorVersion;

        [FieldFormat("Minor layout version", "Increment at every minor change (Only fields append).", BinaryDataType.UInt16)]
        public ushort LayoutMinorVersion;

        /// <summary>
        /// Bytes 12 to 19, followed by the one-byte PacketId at 20.
        /// </summary>
        [FieldFormat("Emitter instance ID", "Unique identifier of the telemetry emitter instance. Must be generated once at emitter startup and remain constant for the lifetime of the process or telemetry session. Used to distinguish multiple concurrent emitters and avoid mixing data streams. Should be non-zero when possible.", BinaryDataType.UInt64)]
        public ulong EmitterInstanceId;

        // ----------------------- Packet header Informations ------------------------

        [FieldFormat("Packet type Id", "Packet type identifier. Currently always 0. Reserved for future extension (e.g. multiple packet types or partial updates).", BinaryDataType.Byte)]
        public byte PacketId;

        /// <summary>
        /// Bytes 21 to 28; receiving 41 right after 39 shows that 40 was lost, and a repeated or
        /// lower value shows duplication or reordering.
        /// </summary>
        [FieldFormat("Packet counter", "Monotonic increasing counter incremented for every packet sent. Must not reset during a session. Used to detect packet loss, duplication, or reordering. Packets should continue to be emitted even when the game is paused.", BinaryDataType.UInt64)]
        public ulong PacketsCounter;

        // ----------------------- Session state informations ------------------------

        [FieldFormat("Session running flag", "1 if a session is currently active, 0 otherwise.", BinaryDataType.Byte)]
        public byte IsSessionRunning;

        /// <summary>
        /// Byte 30, with the running flag at 29; flags are single bytes holding 0 or 1 because a
        /// marshaled bool defaults to four bytes and would shift the layout.
        /// </summary>
        [FieldFormat("Session paused flag", "1 if the current session is paused, 0 otherwise.", BinaryDataType.Byte)]
        public byte IsSessionPaused;

        /// <summary>
        /// Bytes 31 to 38; a change in this value is what tells the session time that it may have
        /// restarted from zero.
        /// </summary>
        [FieldFormat("Session unique ID", "Unique identifier of the current session. Changes when a new session starts or restarts. Can be a random 64-bit integer.", BinaryDataType.UInt64)]
        public ulong SessionId;

        /// <summary>
        /// Byte 39; the user, AI and spectator flags follow at 40, 41 and 42.
        /// </summary>
        [FieldFormat("Replay mode flag", "1 if the telemetry is coming from replayed data rather than live gameplay. When set, consumers may choose to disable real-time features such as motion or haptics, but all telemetry fields should otherwise remain valid and consistent with normal playback.", BinaryDataType.Byte)]
        public byte IsReplay;

        [FieldFormat("User in control flag", "1 if the user is currently in control, 0 otherwise.", BinaryDataType.Byte)]
        public byte IsUserInControl;

        /// <summary>
        /// This flag and IsUserInControl may both be 1 at once, so treat them as independent flags
        /// rather than as a single state.
        /// </summary>
        [FieldFormat("AI in control flag", "1 if the AI is currently in control of the user's vehicle. Can be combined with IsUserInControl during assisted drivings (pit entry, pit exit etc ...)", BinaryDataType.Byte)]
        public byte IsAIInControl;

        [FieldFormat("Spectator mode flag", "1 if the user is spectating rather than actively participating. Telemetry remains valid, but may not represent a player-controlled vehicle.", BinaryDataType.Byte)]
        public byte IsSpectator;

        /// <summary>
        /// Bytes 43 to 50, an unaligned double under Pack = 1.
        /// </summary>
        [FieldFormat("Session time (seconds)", "Accurate session time in seconds. Intended for physics computations and precise timing.  May reset when SessionId changes.", BinaryDataType.Double)]
        public double SessionTimeSeconds;

        // ----------------------- Continuity hint  ------------------------

        [FieldFormat("Physics discontinuity counter", "Incremented once each time a discontinuity occurs where physics continuity may be broken (teleportation, AI control switch, replay rewind/seek, etc.). Used to detect abrupt changes and allow consumers (e.g. motion systems) to reset or smooth transitions. Must remain constant otherwise. May increment together with a SessionId change.", BinaryDataType.UInt32)]
        public uint PhysicsDiscontinuityCounter;
    }
}
