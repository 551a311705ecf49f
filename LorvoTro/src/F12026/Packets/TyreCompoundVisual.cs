/*
 * Visual compounds are numbered implicitly from Soft 0, so C5 is 12 and C1 is 16.
 */
namespace LorvoTro.F12026.Packets
{
    public enum TyreCompoundVisual : byte
    {
        Soft,
        Medium,
        Hard,
        Intermediate,
        Wet,
        ClassicDry,
        ClassicWet,
        F2SuperSoft,
        F2Soft,
        F2Medium,
        F2Hard,
        F2Wet,
        C5,
        C4,
        C3,
        C2,
        C1,
    }
}
