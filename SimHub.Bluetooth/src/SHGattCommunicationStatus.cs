/*
 * Result of a GATT read, numbered so the platform status can be cast directly.
 */
namespace SimHub.Bluetooth
{
    public enum SHGattCommunicationStatus
    {
        Success = 0,
        Unreachable = 1,
        ProtocolError = 2,
        AccessDenied = 3
    }
}
