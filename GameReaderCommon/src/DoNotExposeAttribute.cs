/*
 * Marker attribute carrying no data; only whether it is applied matters.
 */
using System;

namespace GameReaderCommon {
    public class DoNotExposeAttribute : Attribute {
        public DoNotExposeAttribute() {
        }
    }
}
