// Stand-in for IntelHexFormatReader's HexFileReader (outside library, not served): loads the records of
// an Intel HEX file into a memory image of a given size (data records at their address, with the
// extended segment and linear address records, up to the end-of-file record). Memory that no record
// fills reads 0xFF, as erased flash does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace IntelHexFormatReader
{
    public class HexFileReader
    {
        private readonly string[] lines;
        private readonly int memorySize;

        public HexFileReader(IEnumerable<string> hexFileLines, int memorySize)
        {
            lines = hexFileLines.ToArray();
            this.memorySize = memorySize;
        }

        public Model.MemoryBlock Parse()
        {
            var block = new Model.MemoryBlock(memorySize);
            int baseAddress = 0;
            foreach (var line in lines.Where(l => !string.IsNullOrWhiteSpace(l)))
            {
                var record = HexFileLineParser.ParseLine(line);
                switch (record.RecordType)
                {
                    case 0:
                        for (int i = 0; i < record.Bytes.Length; i++)
                        {
                            var address = baseAddress + record.Address + i;
                            if (address >= memorySize)
                                throw new IndexOutOfRangeException($"Address 0x{address:X} is past the memory size 0x{memorySize:X}");
                            block.Cells[address].Value = record.Bytes[i];
                        }
                        break;
                    case 1:
                        return block;
                    case 2:
                        baseAddress = ((record.Bytes[0] << 8) | record.Bytes[1]) * 16;
                        break;
                    case 4:
                        baseAddress = ((record.Bytes[0] << 8) | record.Bytes[1]) << 16;
                        break;
                }
            }
            return block;
        }
    }
}

namespace IntelHexFormatReader.Model
{
    public class MemoryCell
    {
        public int Address { get; set; }

        public byte Value { get; set; }
    }

    public class MemoryBlock
    {
        public MemoryBlock(int size)
        {
            Cells = Enumerable.Range(0, size).Select(i => new MemoryCell { Address = i, Value = 0xFF }).ToArray();
        }

        public MemoryCell[] Cells { get; }
    }
}
