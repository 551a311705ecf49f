/*
 * Reads a replay data file together with its companion index file, whose name is the data file
 * name with "idx" appended. Each data record is a type byte, a 4-byte length and a payload, and
 * the Int64 position of the index region sits at offset 50. The index file has a 5-byte header
 * starting with a version byte, followed by fixed-size entries giving each record's type,
 * position, picture position and, from version 2, frame time. Streams stay open from construction
 * until Close. Entries come from ReadEntry, and ReadData or ReadPicture then read the payload.
 */
using System.Collections.Generic;
using System.IO;

namespace GameReaderCommon.Replays
{
    public class ReplayIndexReader
    {
        /// <summary>
        /// Both streams stay open between calls because every read method seeks on them; Close
        /// disposes them and sets them to null.
        /// </summary>
        private FileStream fileStream;
        private FileStream indexfileStream;
        private long IndexPosition { get; set; }

        public ReplayIndexReader(string fileName)
        {
            Filename = fileName;
            OpenFile(fileName);          
        }

        public void Close()
        {
            fileStream?.Close();
            fileStream?.Dispose();
            fileStream = null;

            indexfileStream?.Close();
            indexfileStream?.Dispose();
            indexfileStream = null;
        }

        public byte[] ReadPicture(long picturePosition)
        {
            // The +1 skips the record's type byte; the next 4 bytes give the payload length, which
            // is then read into a new array.
            fileStream.Seek(picturePosition + 1, SeekOrigin.Begin);
            byte[] sizeByte = new byte[4];
            fileStream.Read(sizeByte, 0, 4);
            var recordLength = System.BitConverter.ToInt32(sizeByte, 0);
            var tmpByte = new byte[recordLength];
            fileStream.Read(tmpByte, 0, recordLength);
            return tmpByte;
        }

        /// <summary>
        /// Scans the data file for record positions, closes both streams, hands the entries and
        /// file name to ReplayWriter.WriteEntries, then reopens, which reloads Version and
        /// RecordCount if the index file now exists.
        /// </summary>
        public void Upgrade()
        {
            // close the file before upgrading      
            List<ReplayFileEntry> refc = ExtractPositionsFromFile();

            fileStream.Close();
            fileStream.Dispose();
            indexfileStream?.Close();
            indexfileStream?.Dispose();

            //write cache file
            ReplayWriter<object>.WriteEntries(refc, Filename);

            OpenFile(Filename);
        }

        /// <summary>
        /// Length of FileEntry record
        /// Version1 : record is 17 bytes (1+8+8)
        /// version2 : record is 25 bytes (1+8+8+8)
        /// </summary>
        private int FileEntryLength
        {
            get
            {
                // Any version other than 1, including 0 when no index file has been opened, uses
                // the 25-byte layout.
                return Version == 1 ? 17 : 25;
            }
        }
        private long GetIndexPosition()
        {
            fileStream.Seek(50, SeekOrigin.Begin);
            byte[] indexPos = new byte[8];
            fileStream.Read(indexPos, 0, 8);
            return System.BitConverter.ToInt64(indexPos, 0);
        }

        private void OpenFile(string fileName)
        {
            //must not use "using"
            fileStream = new FileStream(fileName, FileMode.Open);

            IndexPosition = GetIndexPosition();

            // check if cache file exist
            if (File.Exists(fileName + "idx"))
            {
                indexfileStream = new FileStream(fileName + "idx", FileMode.Open);
                Version = indexfileStream.ReadByte();                
                // The 5-byte header is excluded before dividing: a 255-byte version 2 file holds
                // (255 - 5) / 25 = 10 entries. Without an index file, RecordCount keeps its
                // previous value, which is 0 for a new reader.
                RecordCount = (int)(indexfileStream.Length - 5) / FileEntryLength;
            }
        }

        public bool HasIndex
        {
            get
            {
                return indexfileStream != null;
            }
        }

        public int RecordCount { get; private set; }
        public int Version { get; private set; }

        public string Filename { get; }

        public List<ReplayFileEntry> ExtractPositionsFromFile()
        {
            var max = fileStream.Length;
            // A positive index position marks where record data ends, so the scan stops there
            // instead of reading into the index region.
            if (IndexPosition > 0)
            {
                max = IndexPosition;
            }

            List<ReplayFileEntry> retList = new List<ReplayFileEntry>();
            fileStream.Seek(4, SeekOrigin.Begin);
            byte[] sizeByte = new byte[4];
            while (fileStream.Position < max)
            {
                //read type
                var entryType = fileStream.ReadByte();
                //read length
                fileStream.Read(sizeByte, 0, 4);
                var recordlength = System.BitConverter.ToInt32(sizeByte, 0);
                // After the type byte and length are read, Position is 5 past the record start,
                // hence the -5; the seek below then skips the payload to the next record's type
                // byte.
                retList.Add(new ReplayFileEntry()
                {
                    EntryType = entryType,
                    EntryPosition = fileStream.Position - 5
                });
                fileStream.Seek(recordlength, SeekOrigin.Current);
            }

            return retList;
        }

        public ReplayFileEntry ReadEntryFromfile(int idx)
        {
            // Entries are fixed-size after the 5-byte header, so entry 2 of a version 2 index
            // starts at 5 + 25 * 2 = 55.
            indexfileStream.Seek(5 + (FileEntryLength * idx), SeekOrigin.Begin);
            byte[] buffer = new byte[FileEntryLength];
            indexfileStream.Read(buffer, 0, FileEntryLength);

            byte recordType = buffer[0];
            long recordPosition = System.BitConverter.ToInt64(buffer, 1);
            long pictureRecordPosition = System.BitConverter.ToInt64(buffer, 9);

            // Version 1 entries carry no frame time, so -1 second marks it as absent.
            System.TimeSpan frameTime = System.TimeSpan.FromSeconds(-1);
            if (Version > 1)
            {
                frameTime = System.TimeSpan.FromSeconds(System.BitConverter.ToDouble(buffer, 17));
            }

            return new ReplayFileEntry() { Index = idx, EntryType = recordType, EntryPosition = recordPosition, PicturePosition = pictureRecordPosition, FrameTime = frameTime };
        }

        public IEnumerable<ReplayFileEntry> ReadAllEntries()
        {
            List<ReplayFileEntry> tmp = new List<ReplayFileEntry>();
            for (int x = 0; x < RecordCount; x++)
            {
                tmp.Add(ReadEntryFromfile(x));
            }
            return tmp;
        }

        public ReplayFileEntry ReadEntry(int idx)
        {
            // ReadEntryFromfile leaves RecordLength unset; this fills it from the length field
            // after the type byte, and ReadData depends on that value.
            var resp = ReadEntryFromfile(idx);
            byte[] sizeByte = new byte[4];
            fileStream.Seek(resp.EntryPosition + 1, SeekOrigin.Begin);
            fileStream.Read(sizeByte, 0, 4);
            var recordLength = System.BitConverter.ToInt32(sizeByte, 0);
            resp.RecordLength = recordLength;
            return resp;
        }

        public byte[] ReadData(ReplayFileEntry details)
        {
            // The +5 skips the type byte and the 4-byte length to reach the payload.
            fileStream.Seek(details.EntryPosition + 5, SeekOrigin.Begin);
            byte[] tmpByte = new byte[details.RecordLength];
            fileStream.Read(tmpByte, 0, tmpByte.Length);
            return tmpByte;
        }
    }
}
