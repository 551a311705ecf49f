/*
 * Describes one recorded replay: file names, description, location, metadata and record date;
 * PropertyChanged adds change notification, and the internal setters limit those values to this
 * assembly.
 */
using PropertyChanged;
using System;
using SimHub.Plugins;
using TaltaZa.Extensions;
namespace GameReaderCommon
{
    [AddINotifyPropertyChangedInterface]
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
