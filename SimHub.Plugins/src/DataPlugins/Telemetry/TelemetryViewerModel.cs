/*
 * Holds a loaded telemetry record and a position for the viewer. It maps the record index to a
 * video time and finds the video stored beside the file.
 */
using PropertyChanged;
using System;
using System.IO;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.Telemetry
{
    [AddINotifyPropertyChangedInterface]
    public class TelemetryViewerModel
    {
        private TelemetryRecord telemetryRecord;
        private string fileName;
        private int currentIndex;

        public TelemetryRecord TelemetryRecord { get => telemetryRecord; set => telemetryRecord = value; }
        public string FileName { get => fileName; set => fileName = value; }
        public int MaxIndex => TelemetryRecord.Index.Last().Key;
        public int CurrentIndex { get => currentIndex; set => currentIndex = value; }

        /// <summary>
        /// Converts the index to video time at 30 steps per second: index 45 gives 1500 ms.
        /// </summary>
        public TimeSpan VideoTimeSpan => TimeSpan.FromMilliseconds((CurrentIndex * 1000d / 30));
        public string VideoPath
        {
            get
            {
                // For data.json it looks for data.mp4 in the same folder, returning null when that
                // file is absent and the full path otherwise.
                var filePath = Path.ChangeExtension(FileName, ".mp4");
                if (!File.Exists(filePath))
                {
                    return null;
                }
                return new FileInfo(filePath).FullName;
            }
        }
        public TelemetryViewerModel()
        {
        }
    }
}
