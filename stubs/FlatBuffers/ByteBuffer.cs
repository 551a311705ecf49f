// Stand-in for the FlatBuffers runtime's ByteBuffer, Table and IFlatbufferObject (outside library,
// old namespace, not served): little-endian reads over a received buffer, as generated table
// accessors use them.
using System;

namespace FlatBuffers
{
    public class ByteBuffer
    {
        private readonly byte[] buffer;

        public ByteBuffer(byte[] buffer)
        {
            this.buffer = buffer;
        }

        public int Position { get; }

        private void Check(int offset, int size)
        {
            if (offset < 0 || offset > buffer.Length - size)
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }
        }

        private ulong ReadLittleEndian(int offset, int size)
        {
            Check(offset, size);
            ulong value = 0;
            for (int i = size - 1; i >= 0; i--)
            {
                value = (value << 8) | buffer[offset + i];
            }
            return value;
        }

        public byte Get(int index)
        {
            Check(index, 1);
            return buffer[index];
        }

        public sbyte GetSbyte(int index) => (sbyte)Get(index);

        public short GetShort(int offset) => (short)ReadLittleEndian(offset, 2);

        public int GetInt(int offset) => (int)ReadLittleEndian(offset, 4);

        public float GetFloat(int offset)
        {
            Check(offset, 4);
            var bytes = new byte[4];
            Buffer.BlockCopy(buffer, offset, bytes, 0, 4);
            if (!BitConverter.IsLittleEndian) Array.Reverse(bytes);
            return BitConverter.ToSingle(bytes, 0);
        }
    }

    /// <summary>
    /// A table inside a buffer: bb_pos is where it starts; its vtable says at which offsets its
    /// fields are, 0 for a field that is absent.
    /// </summary>
    public struct Table
    {
        public int bb_pos;
        public ByteBuffer bb;

        public Table(int position, ByteBuffer buffer)
        {
            bb_pos = position;
            bb = buffer;
        }

        public int __offset(int vtableOffset)
        {
            int vtable = bb_pos - bb.GetInt(bb_pos);
            return vtableOffset < bb.GetShort(vtable) ? bb.GetShort(vtable + vtableOffset) : 0;
        }

        public int __indirect(int offset)
        {
            return offset + bb.GetInt(offset);
        }

        public int __vector_len(int offset)
        {
            offset += bb_pos;
            offset += bb.GetInt(offset);
            return bb.GetInt(offset);
        }

        public int __vector(int offset)
        {
            offset += bb_pos;
            return offset + bb.GetInt(offset) + sizeof(int);
        }
    }

    public interface IFlatbufferObject
    {
        void __init(int _i, ByteBuffer _bb);
    }
}
