/*
 * Axis resolutions in bits. After Unset (0), a member's integer value plus 6 gives its bit count,
 * so Res07Bits is 1 and Res32Bits is 26, covering 7 to 32 bits.
 */
namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    public enum AxisResolution
    {
        Unset = 0,
        Res07Bits,
        Res08Bits,
        Res09Bits,
        Res10Bits,
        Res11Bits,
        Res12Bits,
        Res13Bits,
        Res14Bits,
        Res15Bits,
        Res16Bits,
        Res17Bits,
        Res18Bits,
        Res19Bits,
        Res20Bits,
        Res21Bits,
        Res22Bits,
        Res23Bits,
        Res24Bits,
        Res25Bits,
        Res26Bits,
        Res27Bits,
        Res28Bits,
        Res29Bits,
        Res30Bits,
        Res31Bits,
        Res32Bits,
    }
}
