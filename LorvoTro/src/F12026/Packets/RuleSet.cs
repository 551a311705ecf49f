/*
 * Byte-backed rule set codes, where Race is 1, TimeTrial 2 and Elimination 12.
 */
namespace LorvoTro.F12026.Packets
{
    public enum RuleSet : byte
    {
        PracticeAndQualifying = 0,
        Race,
        TimeTrial,
        Elimination = 12
    }
}
