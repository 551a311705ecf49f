/*
 * Describes one stored replay: its file, description, location, date, metadata, and the names of
 * its metadata and index files.
 */
using System;

namespace GameReaderCommon
{
    public class ReplayEntry
    {
        public string FileName { get; set; }
        public string Description { get; set; }
        public string Path { get; internal set; }
        public string Date { get; internal set; }
        public ReplayMetadata Metadata { get; set; }
        public DateTime RecordDate { get; internal set; }
        public string MetadataFileName { get; internal set; }
        public string IndexFileName { get; internal set; }
    }
}
