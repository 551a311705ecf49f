/*
 * Marker attribute with no data; only its presence on a target matters.
 */
using System;

namespace GameReaderCommon {
    public sealed class ComputedAttribute : Attribute {
        public ComputedAttribute() {
        }
    }
}
