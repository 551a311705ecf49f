/*
 * Part encodings: String (0), Float, Double, then unsigned and signed 8- to 32-bit integers.
 */
using System;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.Parts.Enums
{
    public enum PartFormat
    {
        String = 0,
        Float,
        Double,
        Uint8,
        UInt16,
        UInt24,
        UInt32,
        Int8,
        Int16,
        Int24,
        Int32,
    }
}
