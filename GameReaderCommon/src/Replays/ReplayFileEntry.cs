/*
 * Describes one entry in a replay file: its type, its byte position and a picture position, its
 * record length, its index and its frame time.
 */
using System;
using System.Diagnostics;
using System.IO.Compression;

namespace GameReaderCommon.Replays
{
    [DebuggerDisplay("EntryType = {EntryType}, EntryPosition = {EntryPosition}, EntryLength = {EntryLength}")]
    public class ReplayFileEntry
    {
        public int EntryType { get; set; }
        public long EntryPosition { get; set; }
        public long PicturePosition { get; set; }
        public int RecordLength { get; set; }
        /// <summary>
        /// Only code inside the same assembly can assign Index.
        /// </summary>
        public int Index { get; internal set; }
        /// <summary>
        /// FrameTime starts at minus one second rather than zero until a caller sets it.
        /// </summary>
        public TimeSpan FrameTime { get; set; } = TimeSpan.FromSeconds(-1);
    }
}
