/*
 * Records one timestamped status line, to which a thumbnail and a saved image path can be attached
 * later. Status and time never change after construction. Thumbnail and FullImagePath raise
 * PropertyChanged, so a bound list entry can show an image that arrives after the entry.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace Simhub.Plugins.Motion.Settings
{
    public class FilterEvent : INotifyPropertyChanged
    {
        public FilterEvent(string status, DateTime eventTime)
        {
            Status = status;
            EventTime = eventTime;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Status { get; }
        public DateTime EventTime { get; }

        /// <summary>
        /// For example, an event at 14:03:07.250 with status "X" reads "[14:03:07.250] X".
        /// </summary>
        public string StatusDescription => $"[{EventTime:HH:mm:ss.fff}] {Status}";

        private BitmapImage thumbnail;
        public BitmapImage Thumbnail
        {
            get => thumbnail;
            set
            {
                if (object.Equals(thumbnail, value))
                {
                    return;
                }
                thumbnail = value;
                OnPropertyChanged(nameof(Thumbnail));
            }
        }

        private string fullImagePath;
        public string FullImagePath
        {
            get => fullImagePath;
            set
            {
                // Ordinal comparison, so paths that differ only in case still count as a change.
                if (string.Equals(fullImagePath, value, StringComparison.Ordinal))
                {
                    return;
                }
                fullImagePath = value;
                OnPropertyChanged(nameof(FullImagePath));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
