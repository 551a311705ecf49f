/*
 * Byte codes for the actual tyre compounds, each set explicitly; they fill 7 to 20 without gaps,
 * in a different order from the declarations.
 */
namespace LorvoTro.F12026.Packets
{
    public enum TyreCompoundActual : byte
    {
        F1ModernC5 = 16,
        F1ModernC4 = 17,
        F1ModernC3 = 18,
        F1ModernC2 = 19,
        F1ModernC1 = 20,
        F1Intermediate = 7,
        F1Wet = 8,
        F1ClassicDry = 9,
        F1ClassicWet = 10,
        F1F2SuperSoft = 11,
        F1F2Soft = 12,
        F1F2Medium = 13,
        F1F2Hard = 14,
        F2Wet = 15
    }
}
