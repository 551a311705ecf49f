/*
 * Declares an attribute with no members, usable only as a marker.
 */
using System;

namespace GameReaderCommon
{
    public class RawIgnoreAttribute : Attribute { }
}
