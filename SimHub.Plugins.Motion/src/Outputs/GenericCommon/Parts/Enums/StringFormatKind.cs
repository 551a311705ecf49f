/*
 * String format choices for a part, with None as the zero value.
 */
using System;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.Parts.Enums
{
    public enum StringFormatKind
    {
        None,
        String,
        AlwaysSignedString,
    }
}
