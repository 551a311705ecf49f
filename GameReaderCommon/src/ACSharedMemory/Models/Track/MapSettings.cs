/*
 * Holds the numeric layout values and image path used to place a track map, exposed as observable
 * properties. Each setter stores the new value and raises PropertyChanged with that property's
 * name only when the value actually differs, so assigning an equal value triggers no listeners.
 * All numbers start at zero and the path starts null.
 */
using Newtonsoft.Json;
using PropertyChanged;

namespace ACSharedMemory.Models.Track
{
    public class MapSettings : System.ComponentModel.INotifyPropertyChanged
    {
        #region Default values
        private double width = 0;
        private double height = 0;
        private double margin = 0;
        private double scaleFactor = 0;
        private double xOffset = 0;
        private double yOffset = 0;
        private double zOffset = 0;
        private double drawingSize = 0;
        private string mapImagePath;
        /// <summary>
        /// Doubles are compared with exact inequality, so a value that differs only by rounding
        /// still counts as a change and notifies. NaN never equals itself, so assigning NaN
        /// notifies on every set.
        /// </summary>
        public double WIDTH { get => this.width; set { if (this.width != value) { this.width = value; OnPropertyChanged(nameof(WIDTH)); } } }
        public double HEIGHT { get => this.height; set { if (this.height != value) { this.height = value; OnPropertyChanged(nameof(HEIGHT)); } } }
        public double MARGIN { get => this.margin; set { if (this.margin != value) { this.margin = value; OnPropertyChanged(nameof(MARGIN)); } } }
        public double SCALE_FACTOR { get => this.scaleFactor; set { if (this.scaleFactor != value) { this.scaleFactor = value; OnPropertyChanged(nameof(SCALE_FACTOR)); } } }
        public double X_OFFSET { get => this.xOffset; set { if (this.xOffset != value) { this.xOffset = value; OnPropertyChanged(nameof(X_OFFSET)); } } }
        public double Y_OFFSET { get => this.yOffset; set { if (this.yOffset != value) { this.yOffset = value; OnPropertyChanged(nameof(Y_OFFSET)); } } }
        public double Z_OFFSET { get => this.zOffset; set { if (this.zOffset != value) { this.zOffset = value; OnPropertyChanged(nameof(Z_OFFSET)); } } }
        public double DRAWING_SIZE { get => this.drawingSize; set { if (this.drawingSize != value) { this.drawingSize = value; OnPropertyChanged(nameof(DRAWING_SIZE)); } } }
        /// <summary>
        /// Ordinal comparison treats paths that differ only in letter case as different and
        /// notifies. Two nulls compare equal.
        /// </summary>
        public string MapImagePath { get => this.mapImagePath; set { if (string.Equals(this.mapImagePath, value, System.StringComparison.Ordinal) is false) { this.mapImagePath = value; OnPropertyChanged(nameof(MapImagePath)); } } }
        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising when nothing is subscribed.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }


}
