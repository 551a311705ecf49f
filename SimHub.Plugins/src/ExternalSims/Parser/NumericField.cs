/*
 * Concrete numeric field classes, one per supported primitive type, adding nothing to Field<T>;
 * their class names become the serialized TypeName.
 */
using System;

namespace SimHub.Plugins.ExternalSims.Parser
{
    public class Int8Field : Field<SByte> {}
    public class ByteField : Field<Byte> { }

    public class Int16Field : Field<Int16> { }
    public class UInt16Field : Field<UInt16> { }

    public class Int32Field : Field<Int32> { }
    public class UInt32Field : Field<UInt32> { }

    public class UInt64Field : Field<UInt64> { }


    public class Float32Field : Field<float> { }
    public class DoubleField : Field<double> { }
}
