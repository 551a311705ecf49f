/*
 * Byte-backed enums for vehicle session state and surface type, each numbered from zero, so zero
 * means Idle or None.
 */
namespace KartKraft
{
    public enum VehicleState : byte
    {
        Idle,
        Pits,
        PitGrid,
        Outlap,
        RollingStart,
        FlyingStart,
        StartGrid,
        Racing,
        Retired,
        Finished
    }

    public enum Surface : byte
    {
        None,
        Asphalt,
        Grass,
        Gravel,
        Kerb,
        Sand,
        Tyre
    }
}
