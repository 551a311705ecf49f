/*
 * Binary field types; Ignore is 0 and the rest count up from it, so Int8 is 1 and UTF8String is
 * 10.
 */
namespace SimHub.Plugins.ExternalSims.Fields
{
    public enum BinaryDataType
    {
        Ignore = 0,
        Int8,
        Byte,
        Int16,
        UInt16,
        Int32,
        UInt32,
        UInt64,
        Float32,
        Double,
        UTF8String
    }    
}
