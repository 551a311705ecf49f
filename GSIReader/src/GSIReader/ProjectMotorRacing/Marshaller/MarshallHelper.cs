/*
 * Deserializes UDP packets into model objects by reflection, and builds zero-filled placeholder
 * objects of the same types. Read checks the packet version, then ReadObject walks the target
 * type's fields in the order TypeCache gives. Primitives are read directly and nested types
 * recursively. Strings and arrays take their length from a one-byte prefix or from an earlier
 * field of the same object. TypeCache computes each type's field descriptors once and shares them
 * with CreateEmpty, which sizes arrays from DefaultArrayLength instead of packet data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.IO;
using GSIReader.ProjectMotorRacing.Models;

namespace GSIReader.ProjectMotorRacing.Marshaller
{
    public static class UdpMarshaller
    {
        public static T Read<T>(UDPPacketType packetType, byte[] data, int startIndex = 0) where T : new()
        {
            // The version is always read from bytes 1 and 2 of the whole buffer, whatever
            // startIndex is. A mismatch for the packet type throws before any field is read.
            var packetVersion = BitConverter.ToUInt16(data, 1);
            if (!Consts.checkPacketVersion(packetType, packetVersion))
            {
                throw new Exception("Invalid packet version");
            }
            using var ms = new MemoryStream(data, startIndex, data.Length - startIndex);
            using var br = new BinaryReader(ms);

            return (T)ReadObject(typeof(T), br, null);
        }

        private static object ReadObject(Type type, BinaryReader br, object parent)
        {
            if (type.IsPrimitive)
            {
                return ReadPrimitive(type, br);
            }
            else if (type == typeof(string))
            {
                // A bare string carries no length on the wire, so it can only be read as a field
                // that has one of the length attributes.
                throw new InvalidOperationException("Strings must use LengthPrefixedString or CollectionSizeHeader");
            }

            var v = Activator.CreateInstance(type);

            // Fields are stored into v one at a time. A field named by CollectionSizeHeader must
            // therefore come before the string or array it sizes; a later one would still hold
            // zero.
            foreach (var field in TypeCache.GetFields(type))
            {
                object value;
                if (field.IsPrimitive)
                {
                    value = ReadPrimitive(field.Field.FieldType, br);
                }
                else if (field.IsString)
                {
                    if (field.LengthPrefixedString)
                    {
                        // The one-byte prefix limits such strings to 255 bytes, which are decoded
                        // as UTF-8.
                        var length = br.ReadByte();
                        byte[] bytes = br.ReadBytes(length);
                        value = Encoding.UTF8.GetString(bytes);
                    }
                    else if (field.CollectionSizeHeader != null)
                    {
                        int length = ReadCollectionLength(type, field.CollectionSizeHeader, v, br);
                        byte[] bytes = br.ReadBytes(length);
                        value = Encoding.UTF8.GetString(bytes);
                    }
                    else
                    {
                        throw new InvalidOperationException($"String {field.Field.Name} missing length info");
                    }
                }
                else if (field.IsArray)
                {
                    if (field.LengthPrefixedArray)
                    {
                        // Array with length prefix
                        var arrayLength = br.ReadByte();
                        // Each element is read in turn through ReadObject, so element types follow
                        // the same rules as top-level objects.
                        var elementType = field.Field.FieldType.GetElementType();
                        var arr = Array.CreateInstance(elementType, arrayLength);
                        for (int i = 0; i < arrayLength; i++)
                        {
                            arr.SetValue(ReadObject(elementType, br, v), i);
                        }
                        value = arr;
                    }
                    else if (field.CollectionSizeHeader != null)
                    {
                        // Array with size from another field
                        int length = ReadCollectionLength(type, field.CollectionSizeHeader, v, br);
                        var elementType = field.Field.FieldType.GetElementType();
                        var arr = Array.CreateInstance(elementType, length);
                        for (int i = 0; i < length; i++)
                        {
                            arr.SetValue(ReadObject(elementType, br, v), i);
                        }
                        value = arr;
                    }
                    else
                    {
                        throw new InvalidOperationException($"Array {field.Field.Name} missing array length attribute");
                    }
                }
                else
                {
                    value = ReadObject(field.Field.FieldType, br, v);
                }

                field.Field.SetValue(v, value);
            }

            return v;
        }


        /// <summary>
        /// Reads the named field's current value from the partly filled instance and widens it to
        /// long, so byte, ushort or int counters all work. The value is rejected when negative or
        /// larger than the bytes left. For example, with 6 bytes remaining a count of 10 throws
        /// InvalidDataException. The bound counts bytes, not elements.
        /// </summary>
        private static int ReadCollectionLength(Type type, string lengthField, object instance, BinaryReader br)
        {
            long length = Convert.ToInt64(type.GetField(lengthField).GetValue(instance));
            long remaining = br.BaseStream.Length - br.BaseStream.Position;
            if (length < 0 || length > remaining)
            {
                throw new InvalidDataException($"Collection length {length} from {lengthField} exceeds packet data");
            }
            return (int)length;
        }

        /// <summary>
        /// BinaryReader reads multi-byte values little-endian. A bool takes one byte, and any
        /// nonzero value is true. Primitives not listed here, such as long or double, throw
        /// NotSupportedException.
        /// </summary>
        private static object ReadPrimitive(Type type, BinaryReader br)
        {
            if (type == typeof(byte)) return br.ReadByte();
            if (type == typeof(bool)) return br.ReadByte() != 0;
            if (type == typeof(short)) return br.ReadInt16();
            if (type == typeof(ushort)) return br.ReadUInt16();
            if (type == typeof(int)) return br.ReadInt32();
            if (type == typeof(uint)) return br.ReadUInt32();
            if (type == typeof(float)) return br.ReadSingle();
            throw new NotSupportedException($"Unsupported primitive type {type}");
        }

        /// <summary>
        /// The result has zero numbers and null strings. Its arrays hold DefaultArrayLength
        /// elements, zero when the attribute is absent, and each element is itself built empty.
        /// </summary>
        public static T ReadEmpty<T>() where T : new()
        {
            return (T)CreateEmpty(typeof(T));
        }

        private static object CreateEmpty(Type type)
        {
            if (type.IsPrimitive) return GetDefault(type);
            if (type == typeof(string)) return null; // Important: don't use Encoding here
            var v = Activator.CreateInstance(type);
            foreach (var field in TypeCache.GetFields(type))
            {
                object value;
                if (field.IsArray)
                {
                    int length = field.DefaultArrayLength;
                    var elementType = field.Field.FieldType.GetElementType();
                    var arr = Array.CreateInstance(elementType, length);
                    for (int i = 0; i < length; i++)
                    {
                        arr.SetValue(CreateEmpty(elementType), i);
                    }
                    value = arr;
                }
                else if (field.IsPrimitive)
                {
                    value = GetDefault(field.Field.FieldType);
                }
                else if (field.IsString)
                {
                    // don't use Encoding here
                    value = null;
                }
                else
                {
                    value = CreateEmpty(field.Field.FieldType);
                }
                field.Field.SetValue(v, value);
            }
            return v;
        }

        private static object GetDefault(Type type)
        {
            // Reached here only for primitives, which are value types, so this yields their zero
            // value.
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }

    /// <summary>
    /// Per-field metadata that TypeCache computes once, so reflection and attribute lookups are not
    /// repeated for every packet.
    /// </summary>
    internal class FieldDescriptor
    {
        public FieldInfo Field;
        public bool IsPrimitive;
        public bool IsString;
        public bool IsArray;
        public bool LengthPrefixedString;
        public bool LengthPrefixedArray;
        public string CollectionSizeHeader;
        public int DefaultArrayLength;
    }

    internal static class TypeCache
    {
        /// <summary>
        /// Guarded by a lock for use from several threads. Entries are never removed, so each type
        /// is inspected once per process.
        /// </summary>
        private static readonly Dictionary<Type, FieldDescriptor[]> Cache = new Dictionary<Type, FieldDescriptor[]>();

        public static FieldDescriptor[] GetFields(Type type)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue(type, out var fields)) return fields;

                // Ordering by MetadataToken gives the fields' declaration order, which is the
                // order their bytes are read in. Both public and private instance fields take
                // part.
                fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .OrderBy(f => f.MetadataToken)
                    .Select(f => new FieldDescriptor
                    {
                        Field = f,
                        IsPrimitive = f.FieldType.IsPrimitive,
                        IsString = f.FieldType == typeof(string),
                        IsArray = f.FieldType.IsArray,
                        LengthPrefixedString = f.GetCustomAttribute<LengthPrefixedStringAttribute>() != null,
                        LengthPrefixedArray = f.GetCustomAttribute<LengthPrefixedArrayAttribute>() != null,
                        CollectionSizeHeader = f.GetCustomAttribute<CollectionSizeHeaderAttribute>()?.LengthField,
                        DefaultArrayLength = f.GetCustomAttribute<DefaultArrayLengthAttribute>()?.Length ?? 0
                    })
                    .ToArray();

                Cache[type] = fields;
                return fields;
            }
        }
    }
}
