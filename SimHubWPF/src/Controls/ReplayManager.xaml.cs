/*
 * Implements a replay manager dialog that lists replay entries, filters them by text, and lets the
 * user play, delete, export, import and annotate each one. Two collections are kept: replayEntries
 * holds the full list, and the bound Replays property holds the filtered copy. Every filter change
 * rebuilds Replays from replayEntries, and a delete removes the entry from both collections.
 * Export writes a .shreplay zip holding a GameName.txt marker plus the replay files. Import checks
 * that marker against the current game and reader before extracting, then reloads the list. The
 * file also holds a telemetry preview control whose model it binds as DataContext.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins;
using SimHub.Plugins.UI;
using SimHub.Plugins.Styles;
using WelraLix;
using TaltaZa.Extensions;
using static TaltaZa.JsonExtensions;
using MahApps.Metro.SimpleChildWindow;
using SimHub;
using Microsoft.Win32;

namespace SimHubWPF.Controls
{
    public partial class ReplayManager : SHDialogContentBase
    {
        /// <summary>
        /// Backing store for the collection the view binds to; it defaults to null until the list
        /// constructor assigns it.
        /// </summary>
        public static readonly DependencyProperty ReplaysProperty = DependencyProperty.Register(nameof(Replays), typeof(ObservableCollection<ReplayEntry>), typeof(ReplayManager), new PropertyMetadata(null));

        /// <summary>
        /// Full, unfiltered list; Replays is always rebuilt from it, so this list is the source of
        /// truth for filtering and deletion.
        /// </summary>
        private ObservableCollection<ReplayEntry> replayEntries;

        public ReplayManager()
        {
            InitializeComponent();
            ShowCancel = true;
        }

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent runs first. Replays gets
        /// a fresh copy, so filtering never changes the caller's collection, while deletes still
        /// reach it through the shared replayEntries reference.
        /// </summary>
        public ReplayManager(ObservableCollection<ReplayEntry> replayEntries) : this()
        {
            this.replayEntries = replayEntries;
            Replays = new ObservableCollection<ReplayEntry>(replayEntries);
        }

        /// <summary>
        /// Raised by Play_Click with the chosen replay's file path, just before the dialog closes.
        /// </summary>
        public event EventHandler<string> OK;

        public ObservableCollection<ReplayEntry> Replays
        {
            get { return (ObservableCollection<ReplayEntry>)GetValue(ReplaysProperty); }
            set { SetValue(ReplaysProperty, value); }
        }

        public override string Title
        {
            get { return SLoc.GetValue(@"ReplayManager_ReplayManager", @"Replay Manager"); }
        }        

        /// <summary>
        /// Decomposes to FormD so accents become separate combining marks, drops the marks, then
        /// recomposes; for example "Nürburgring" becomes "Nurburgring".
        /// </summary>
        private static string RemoveDiacritics(string text)
        {
            var normalizedString = text.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder();

            foreach (var c in normalizedString)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }

            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The entry comes from the clicked element's DataContext; the files are deleted only after
        /// the user confirms with OK.
        /// </summary>
        private async void Delete_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as FrameworkElement).GetDataContext<ReplayEntry>();
            if (await SHMessageBox.Show("Are your sure to want to delete this replay ?", "Confirmation", MessageBoxButton.OKCancel, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.OK)
            {
                File.Delete(model.Path);
                // The metadata and index files are optional companions, so each is deleted only if
                // present, while the main replay file is deleted unconditionally.
                if (File.Exists(model.MetadataFileName))
                {
                    File.Delete(model.MetadataFileName);
                }
                if (File.Exists(model.IndexFileName))
                {
                    File.Delete(model.IndexFileName);
                }

                // Removing from both collections keeps the current filtered view and the full list
                // in step without re-running the filter.
                replayEntries.Remove(model);
                Replays.Remove(model);
            }
        }

        /// <summary>
        /// Streams one zip entry to disk in 1 MB chunks and reports the fraction done after each
        /// chunk. For a 3 MB entry the reported values are about 0.33, 0.67 and 1.0. An empty entry
        /// never enters the loop, so no progress is reported.
        /// </summary>
        public static async Task ExtractEntryWithProgressAsync(
            ZipArchiveEntry entry,
            string destinationPath,
            Action<double> progressCallback)
        {
            // Ensure the destination directory exists  
            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));

            // FileMode.Create overwrites any existing file with the same name in the destination
            // folder.
            using (var zipStream = entry.Open())
            using (var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write))
            {
                var totalBytes = entry.Length; // Uncompressed size  
                long totalRead = 0;

                using (var bufferedStream = new BufferedStream(zipStream, 1_048_576)) // 1 MB buffer  
                {
                    var buffer = new byte[1_048_576]; // 1 MB chunks  
                    int bytesRead;

                    while ((bytesRead = await bufferedStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await fileStream.WriteAsync(buffer, 0, bytesRead);
                        totalRead += bytesRead;

                        // Update progress  
                        var progress = (double)totalRead / totalBytes;
                        progressCallback?.Invoke(progress);
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of the extraction helper for export: it creates the entry first, then copies
        /// the source file in chunks. Progress is the bytes written divided by the source file
        /// length, so an empty file reports nothing.
        /// </summary>
        public static async Task AddFileToZipWithProgressAsync(
            ZipArchive zip,
            string filePath,
            string entryName,
            CompressionLevel compressionLevel,
            Action<double> progressCallback)
        {
            // Create a new entry in the ZIP archive  
            var entry = zip.CreateEntry(entryName, compressionLevel);

            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (var zipStream = entry.Open())
            {
                var buffer = new byte[1_000_000]; // 1 MB buffer
                int bytesRead;
                long totalBytes = fileStream.Length; // Total bytes in the file  
                long totalRead = 0;

                while ((bytesRead = await fileStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await zipStream.WriteAsync(buffer, 0, bytesRead);
                    totalRead += bytesRead;

                    // Update progression  
                    var progress = (double)totalRead / totalBytes;
                    progressCallback?.Invoke(progress);
                }
            }
        }

        /// <summary>
        /// The suggested file name strips the file extension, then a trailing ".telemetry"
        /// (case-insensitively), and appends the current game name. For example, "lap1.telemetry.x"
        /// in game G becomes "lap1_G.shreplay".
        /// </summary>
        private async void Export_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as FrameworkElement).GetDataContext<ReplayEntry>();
            SHSaveFileDialog sHSaveFileDialog = new SHSaveFileDialog("ExportReplay")
            {
                Filter = "Replay file (*.shreplay)|*.shreplay",
                FileName = Path.GetFileNameWithoutExtension(model.Path).TrimEnd(".telemetry", StringComparison.InvariantCultureIgnoreCase) + "_" + PluginManager.Instance.GameName + ".shreplay"
            };
            if (sHSaveFileDialog.ShowDialog() == true)
            {
                var file = sHSaveFileDialog.FileName;
                try
                {

                    // All archive work runs inside the modal progress window, and the dialog
                    // result is awaited only after the window closes.
                    await ProgressWindow.ShowModal(this, "Exporting replay", TimeSpan.FromMilliseconds(500), async (progress) =>
                    {
                        using (FileStream fileStream = new FileStream(file, FileMode.Create))
                        using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Create))
                        {
                            // The marker entry stores the relative game/reader replay path, which
                            // import later compares case-insensitively to decide whether the
                            // archive belongs to the current game.
                            using (Stream fileStreamReader = archive.CreateEntry("GameName.txt").Open())
                            {
                                string GameName = PluginManager.Instance.GameManager.GetRelativeGameAndReaderReplayPath();
                                byte[] gameNameBytes = Encoding.UTF8.GetBytes(GameName);
                                fileStreamReader.Write(gameNameBytes, 0, gameNameBytes.Length);
                            }

                            // Metadata and index files are added only if they exist, with fast
                            // compression and no progress reporting. They go under the same
                            // relative folder as the replay file.
                            if (File.Exists(model.MetadataFileName))
                            {
                                archive.CreateEntryFromFile(model.MetadataFileName, Path.Combine(PluginManager.Instance.GameManager.GetRelativeGameAndReaderReplayPath(), Path.GetFileName(model.MetadataFileName)), CompressionLevel.Fastest);
                            }

                            if (File.Exists(model.IndexFileName))
                            {
                                archive.CreateEntryFromFile(model.IndexFileName, Path.Combine(PluginManager.Instance.GameManager.GetRelativeGameAndReaderReplayPath(), Path.GetFileName(model.IndexFileName)), CompressionLevel.Fastest);
                            }

                            // Only the main replay file drives the progress bar. It is stored
                            // uncompressed, so its size in the archive matches the source.
                            await AddFileToZipWithProgressAsync(
                                zip: archive,
                                filePath: model.Path,
                                entryName: Path.Combine(PluginManager.Instance.GameManager.GetRelativeGameAndReaderReplayPath(), Path.GetFileName(model.Path)),
                                compressionLevel: CompressionLevel.NoCompression,
                                progressCallback: (p) =>
                                {
                                    progress.Progression = p;
                                }
                            );
                        }
                    });
                }
                catch
                {
                    await SHMessageBox.Show("An error occurred while exporting the replay", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// A blank or whitespace search matches everything. Otherwise the car model, track name and
        /// description are joined with spaces, accent-stripped and lower-cased, then checked for
        /// the search text. Missing metadata leaves only the separators, so nothing but blank
        /// searches match such entries.
        /// </summary>
        private bool Filter(ReplayEntry i, string e)
        {
            if (string.IsNullOrWhiteSpace(e))
                return true;

            return RemoveDiacritics(i.Metadata?.CarModel + " " + i.Metadata?.TrackName + " " + i.Metadata?.Description).ToLower().Contains(RemoveDiacritics(e).ToLower());
        }

        private void Play_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as FrameworkElement).GetDataContext<ReplayEntry>();
            OK?.Invoke(this, model.Path);
            Close();
        }

        /// <summary>
        /// Each change builds a new collection from the full list instead of editing the current
        /// one, so successive searches never narrow each other.
        /// </summary>
        private void TxtSearch_FilterChanged(object sender, string e)
        {
            Replays = new ObservableCollection<ReplayEntry>(replayEntries.Where(i => Filter(i, e)));
        }

        private void OpenReplayFolder_Click(object sender, RoutedEventArgs e)
        {
            // Creating the folder first ensures Process.Start opens a directory that exists, even
            // before any replay has been saved.
            Directory.CreateDirectory(PluginManager.Instance.GameManager.GetGameAndReaderReplayPath());
            Process.Start(PluginManager.Instance.GameManager.GetGameAndReaderReplayPath());
        }

        /// <summary>
        /// Import makes two passes over the archive. The first finds GameName.txt by entry name, in
        /// any folder; the second extracts every other entry.
        /// </summary>
        private async void ImportReplay_Click(object sender, RoutedEventArgs e)
        {
            SHOpenFileDialog sHOpenFileDialog = new SHOpenFileDialog("ImportReplay")
            {
                Filter = "Replay file (*.shreplay)|*.shreplay"
            };
            if (sHOpenFileDialog.ShowDialog() == true)
            {
                var file = sHOpenFileDialog.FileName;
                
                await ProgressWindow.ShowModal(this, "Importing replay", TimeSpan.FromMilliseconds(500), async (progress) =>
                {
                    try
                    {
                        using (FileStream fileStream = new FileStream(file, FileMode.Open))
                        using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Read))
                        {
                            string GameName = null;
                            foreach (ZipArchiveEntry entry in archive.Entries)
                            {
                                if (entry.Name == "GameName.txt")
                                {
                                    using (StreamReader reader = new StreamReader(entry.Open()))
                                    {
                                        GameName = reader.ReadToEnd();
                                    }
                                }
                            }

                            // An archive without the marker entry is rejected before anything is
                            // written to disk.
                            if (GameName == null)
                            {
                                await SHMessageBox.Show("The replay file is not valid", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                return;
                            }

                            // A marker from another game or reader also aborts before extraction,
                            // and the message shows the stored value.
                            if (!GameName.Equals(PluginManager.Instance.GameManager.GetRelativeGameAndReaderReplayPath(), StringComparison.InvariantCultureIgnoreCase))
                            {
                                await SHMessageBox.Show("The replay file has been exported from another game / reader : " + GameName, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                return;
                            }
                            foreach (ZipArchiveEntry entry in archive.Entries)
                            {
                                if (entry.Name != "GameName.txt")
                                {
                                    // Path.GetFileName flattens each entry into the current replay
                                    // folder, dropping the relative folder written at export. The
                                    // progress bar restarts from zero for each extracted file.
                                    await ExtractEntryWithProgressAsync(
                                        entry,
                                        Path.Combine(PluginManager.Instance.GameManager.GetGameAndReaderReplayPath(), Path.GetFileName(entry.Name)),
                                        (p) =>
                                        {
                                            progress.Progression = p;
                                        }
                                    );
                                }
                            }
                        }
                    }
                    catch
                    {
                        await SHMessageBox.Show("An error occurred while importing the replay", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                });

                // This runs after the progress window closes, whatever the outcome. It clears the
                // search box and reloads the list from the game manager, which replaces the
                // replayEntries reference with a new collection.
                txtFilter.Text = "";
                replayEntries = PluginManager.Instance.GameManager.GetReplays();
                Replays = new ObservableCollection<ReplayEntry>(replayEntries);
            }
        }

        private void SHLinkButtonSmall_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Opens a text editor on the current description and saves only when the user confirms
        /// with OK.
        /// </summary>
        private async void EditComment_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as FrameworkElement).GetDataContext<ReplayEntry>();

            var replayEditor = SHTextEditorDialog.Create("Replay comment", model.Metadata?.Description, true);

            if (await replayEditor.ShowDialogAsync(this) == System.Windows.Forms.DialogResult.OK)
            {
                // When the entry has no metadata yet, a new object marked IsEmpty is created, so a
                // comment can be saved for any replay.
                model.Metadata = model.Metadata ?? new ReplayMetadata() { IsEmpty = true };
                model.Metadata.Description = replayEditor.Text;
                // The whole metadata object is written as JSON to the entry's metadata file, which
                // Delete and Export also use.
                model.Metadata.ToJsonFile(model.MetadataFileName);
            }
        }
    }

    /// <summary>
    /// Plain auto-properties hold the preview values. Setting one does not raise PropertyChanged,
    /// so bindings pick up values when the DataContext is assigned.
    /// </summary>
    public class TelemetryPreviewModel : INotifyPropertyChanged
    {
        public bool ShowInterface { get; set; }

        public double Speed { get; set; }

        public double Rpms { get; set; }

        public string Gear { get; set; }

        public string LapTime { get; set; }

        public double Clutch { get; set; }

        public double Brake { get; set; }

        public double Throttle { get; set; }

        public double Roll { get; set; }

        public double Pitch { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Logique d'interaction pour TelemetryPreview.xaml
    /// </summary>
    public partial class TelemetryPreview : UserControl
    {
        private TelemetryPreviewModel Model;
        /// <summary>
        /// Subscribes to the static SDataUpdated event at construction, before the model exists;
        /// the model is created and bound right after.
        /// </summary>
        public TelemetryPreview()
        {
            InitializeComponent();
            PluginManager.SDataUpdated += PluginManager_SDataUpdated;
            Model = new TelemetryPreviewModel();
            DataContext = Model;
            Loaded += TelemetryPreview_Loaded;
        }

        /// <summary>
        /// Assigns the same model again on Loaded, restoring it if the DataContext was replaced
        /// between construction and loading.
        /// </summary>
        private void TelemetryPreview_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = Model;
        }

        /// <summary>
        /// Receives the game data by reference each time the static update event is raised.
        /// </summary>
        private void PluginManager_SDataUpdated(ref GameReaderCommon.GameData data, PluginManager manager)
        {
        }
    }
}
