/*
 * Byte order choice; LittleEndian is 0, so it is the default value.
 */
namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    public enum Endianness
    {
        LittleEndian = 0,
        BigEndian,
    }
}
