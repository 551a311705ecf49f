/*
 * Defines an empty sealed attribute whose only information is its presence.
 */
using System;

namespace GameReaderCommon
{
    public sealed class ComputedAttribute : Attribute { }
}
