/*
 * Holds the numeric settings for drawing a track map and the path of its image, and raises
 * PropertyChanged when one of them actually changes. Each setter compares the new value with the
 * stored one and returns early on a match, so assigning the same value twice raises one
 * notification, not two.
 */
using ACSharedMemory.Models.Track;
using GameReaderCommon;
using System;
using System.ComponentModel;

namespace ACSharedMemory.Models.Track
{
    public class MapSettings : INotifyPropertyChanged
    {
        private double width;
        private double height;
        private double margin;
        private double scaleFactor;
        private double xOffset;
        private double yOffset;
        private double zOffset;
        private double drawingSize;
        private string mapImagePath;

        /// <summary>
        /// Doubles are compared with ==, so NaN never equals a stored NaN, and assigning NaN again
        /// notifies every time.
        /// </summary>
        public double WIDTH { get => width; set { if (width == value) return; width = value; NotifyPropertyChanged(nameof(WIDTH)); } }
        public double HEIGHT { get => height; set { if (height == value) return; height = value; NotifyPropertyChanged(nameof(HEIGHT)); } }
        public double MARGIN { get => margin; set { if (margin == value) return; margin = value; NotifyPropertyChanged(nameof(MARGIN)); } }
        public double SCALE_FACTOR { get => scaleFactor; set { if (scaleFactor == value) return; scaleFactor = value; NotifyPropertyChanged(nameof(SCALE_FACTOR)); } }
        public double X_OFFSET { get => xOffset; set { if (xOffset == value) return; xOffset = value; NotifyPropertyChanged(nameof(X_OFFSET)); } }
        public double Y_OFFSET { get => yOffset; set { if (yOffset == value) return; yOffset = value; NotifyPropertyChanged(nameof(Y_OFFSET)); } }
        public double Z_OFFSET { get => zOffset; set { if (zOffset == value) return; zOffset = value; NotifyPropertyChanged(nameof(Z_OFFSET)); } }
        public double DRAWING_SIZE { get => drawingSize; set { if (drawingSize == value) return; drawingSize = value; NotifyPropertyChanged(nameof(DRAWING_SIZE)); } }
        /// <summary>
        /// Static string.Equals is null-safe and ordinal: null to null counts as no change, while a
        /// difference only in case counts as a change.
        /// </summary>
        public string MapImagePath { get => mapImagePath; set { if (string.Equals(mapImagePath, value)) return; mapImagePath = value; NotifyPropertyChanged(nameof(MapImagePath)); } }

        /// <summary>
        /// Marks the event's compiler-generated delegate field as NonSerialized, so formatters that
        /// honor it skip the subscriber list.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers this does nothing; handlers run synchronously on the setter's
            // thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
