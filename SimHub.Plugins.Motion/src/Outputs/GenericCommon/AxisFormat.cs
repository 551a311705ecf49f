/*
 * Axis value encodings; Unset is 0, so an unassigned format reads as Unset.
 */
namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    public enum AxisFormat
    {
        Unset = 0,
        Binary,
        NumberString,
        HexString,
    }
}
