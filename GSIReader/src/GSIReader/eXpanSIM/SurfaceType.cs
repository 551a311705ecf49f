/*
 * Internal int-backed surface codes from None (0) to Other (14), numbered explicitly so reordering
 * members keeps each value.
 */
namespace GSIReader.eXpanSIM
{
    internal enum SurfaceType
    {
        None = 0,

        Asphalt = 1,
        Concrete = 2,
        Stones = 3,
        DryGround = 4,
        WetMud = 5,
        Ice = 6,

        Wood = 7,
        Metal = 8,
        Hedgehog = 9,
        SandGravel = 10,
        Flesh = 11,

        KickPlate = 12,
        Skidpad = 13,

        Other = 14
    }
}
