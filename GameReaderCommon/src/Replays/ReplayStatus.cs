/*
 * Holds the playback state of one replay for data binding: position, record count, range, pause,
 * speed, screenshot preview, bookmarks and metadata. Each property raises PropertyChanged only
 * when its value actually changes. Setting FileName loads bookmarks from a file beside the replay
 * and wires them so that adding, removing or editing a bookmark rewrites that file at once.
 * Setting Metadata likewise wires every metadata property change to a save beside the replay.
 * ReplayReader changes Position and PreviewImage during playback, and UpdateUIData raises both
 * again.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using TaltaZa;

namespace GameReaderCommon.Replays
{
    public class ReplayStatus : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Defaults to true, so ReplayReader decodes screenshots unless this is switched off.
        /// </summary>
        private bool showScreenShots = true;

        public bool ShowScreenShots
        {
            get => showScreenShots; set
            {
                if (showScreenShots == value)
                    return;

                showScreenShots = value;
                OnPropertyChanged();
            }
        }

        private int position;

        /// <summary>
        /// Index of the current record; ReplayReader advances it by ReplaySpeedMultiplier on each
        /// read and rewinds it to 0 at the end of the file.
        /// </summary>
        public int Position
        {
            get => position; set
            {
                if (position == value)
                    return;

                position = value;
                OnPropertyChanged();
            }
        }

        private int totalRecords;

        public int TotalRecords
        {
            get => totalRecords; set
            {
                if (totalRecords == value)
                    return;

                totalRecords = value;
                OnPropertyChanged();
            }
        }

        private string fileName;

        public string FileName
        {
            get => fileName; set
            {
                // The comparison is ordinal, so a name that differs only in case counts as a
                // change and reloads the bookmarks.
                if (string.Equals(fileName, value, StringComparison.Ordinal))
                    return;

                fileName = value;
                // Bookmarks are reloaded before PropertyChanged fires, so listeners already see
                // the new list.
                OnFileNameChanged();
                OnPropertyChanged();
            }
        }

        public void OnFileNameChanged()
        {
            // A null result is replaced by an empty collection, so the handlers and saves below
            // always have a list to work on.
            Bookmarks = (FileName + ".bm").FromJsonFileOrDefault<ObservableCollection<BookMark>>() ?? new ObservableCollection<BookMark>();
            Bookmarks.CollectionChanged += Bookmarks_CollectionChanged;
            BindBookMarks();
        }

        /// <summary>
        /// Every add or remove both rebinds, so new bookmarks get the edit handler, and saves the
        /// list.
        /// </summary>
        private void Bookmarks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BindBookMarks();

            SaveBookmarks();
        }

        /// <summary>
        /// Unsubscribing before subscribing keeps each bookmark on a single handler, even though
        /// this runs after every collection change.
        /// </summary>
        private void BindBookMarks()
        {
            foreach (BookMark item in Bookmarks)
            {
                (item as INotifyPropertyChanged).PropertyChanged -= ReplayStatus_PropertyChanged;
                (item as INotifyPropertyChanged).PropertyChanged += ReplayStatus_PropertyChanged;
            }
        }

        /// <summary>
        /// An empty list deletes the .bm file instead of writing an empty one; a failed delete is
        /// ignored.
        /// </summary>
        public void SaveBookmarks()
        {
            if (Bookmarks.Count == 0)
            {
                try
                {
                    if (File.Exists(FileName + ".bm"))
                        File.Delete(FileName + ".bm");
                }
                catch { }
                return;
            }
            Bookmarks.ToJsonFile(FileName + ".bm");
        }

        /// <summary>
        /// Editing any bound bookmark rewrites the whole .bm file.
        /// </summary>
        private void ReplayStatus_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SaveBookmarks();
        }

        private BitmapImage previewImage;

        public BitmapImage PreviewImage
        {
            get => previewImage; set
            {
                if (Equals(previewImage, value))
                    return;

                previewImage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Lower bound of playback; Read snaps positions below it back to this value.
        /// </summary>
        private int rangeMin;

        public int RangeMin
        {
            get => rangeMin; set
            {
                if (rangeMin == value)
                    return;

                rangeMin = value;
                OnPropertyChanged();
            }
        }

        private int rangeMax;

        /// <summary>
        /// Exclusive upper bound of playback; ReplayReader loops back to RangeMin when it reaches
        /// this value.
        /// </summary>
        public int RangeMax
        {
            get => rangeMax; set
            {
                if (rangeMax == value)
                    return;

                rangeMax = value;
                OnPropertyChanged();
            }
        }

        private bool isPaused;

        public bool IsPaused
        {
            get => isPaused; set
            {
                if (isPaused == value)
                    return;

                isPaused = value;
                OnPropertyChanged();
            }
        }

        private int replaySpeedMultiplier = 1;

        /// <summary>
        /// Number of records the position moves on each unpaused read; 1 plays every record.
        /// </summary>
        public int ReplaySpeedMultiplier
        {
            get => replaySpeedMultiplier; set
            {
                if (replaySpeedMultiplier == value)
                    return;

                replaySpeedMultiplier = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<BookMark> bookmarks = new ObservableCollection<BookMark>();

        public ObservableCollection<BookMark> Bookmarks
        {
            get => bookmarks; private set
            {
                if (Equals(Bookmarks, value))
                    return;

                bookmarks = value;
                OnPropertyChanged();
            }
        }

        private ReplayMetadata metadata;

        public ReplayMetadata Metadata
        {
            get => metadata; set
            {
                if (Equals(metadata, value))
                    return;

                metadata = value;
                // Subscribes before notifying, so edits to the new metadata are saved from this
                // point on.
                OnMetadataChanged();
                OnPropertyChanged();
            }
        }

        public void OnMetadataChanged()
        {
            (Metadata as INotifyPropertyChanged).PropertyChanged += Metadata_PropertyChanged1;
        }

        /// <summary>
        /// Each metadata property change writes the file name plus ".metadata", using the FileName
        /// current at that moment.
        /// </summary>
        private void Metadata_PropertyChanged1(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Metadata.ToJsonFile(FileName + ".metadata");
        }

        /// <summary>
        /// Raised by the replay window's timer on the UI thread: the reader's thread moves Position at every
        /// frame, the window's slider and preview follow it here.
        /// </summary>
        public void UpdateUIData()
        {
            OnPropertyChanged(nameof(Position));
            OnPropertyChanged(nameof(PreviewImage));
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters pass no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
