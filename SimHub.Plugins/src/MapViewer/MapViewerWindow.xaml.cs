/*
 * Shows a recorded track map file in a zoomable canvas and lets the user step through the other
 * `.shtl` files in the same folder. `LoadFile` is the single entry point: it stores the current
 * path, works out the previous and next neighbours, reads the gzipped JSON record and redraws
 * everything. The previous/next buttons, the track-width spinner and the constructor all call it
 * again. The three path fields are the only state the handlers share.
 */
using GameReaderCommon;
using SimHub.Plugins.DataPlugins.PersistantTracker;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TaltaZa;

namespace MapViewer
{
    /// <summary>
    /// Logique d'interaction pour MapViewerWindow.xaml
    /// </summary>
    public partial class MapViewerWindow : Window
    {
        private string CurrentFile = null;
        private string NextFile = null;
        private string PreviousFile = null;

        public MapViewerWindow()
        {
            InitializeComponent();

            // Element 0 is the executable, so the file to open is expected as the first real
            // argument.
            var files = Environment.GetCommandLineArgs();
            LoadFile(files[1]);

            this.ZoomBorder.Loaded += ZoomBorder_Loaded;
        }

        /// <summary>
        /// Replaces all canvas content on every call. Coordinates are shifted so the smallest x and
        /// z land at 200, which leaves a 200-unit margin on each side.
        /// </summary>
        private void LoadFile(string file)
        {
            CurrentFile = file;
            var otherFiles = System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(file), "*.shtl").ToList();

            // Precalculate the next and previous file, to make the navigation through files easier

            var fileIndex = otherFiles.FindIndex(i => System.IO.Path.GetFileName(i) == System.IO.Path.GetFileName(file));

            // When the file is not found in the listing, `fileIndex` is -1. `PreviousFile` then
            // becomes null and `NextFile` becomes the first listed file, if the folder has one.
            if (fileIndex > 0)
            {
                PreviousFile = otherFiles[fileIndex - 1];
            }
            else
            {
                PreviousFile = null;
            }

            if (fileIndex < otherFiles.Count - 1)
            {
                NextFile = otherFiles[fileIndex + 1];
            }
            else
            {
                NextFile = null;
            }

            // Buttons are disabled at the ends of the listing, so the click handlers are only
            // reached with a non-null neighbour.
            Next.IsEnabled = NextFile != null;
            Previous.IsEnabled = PreviousFile != null;

            var dataRecord = file.FromJsonGZipFile<DataRecord>();
            // The position shown is 1-based; for example, the third of ten files shows "3/10".
            Title = "SimHub map : " + System.IO.Path.GetFileName(file) + $" v{dataRecord?.Version.ToString()} {(fileIndex + 1)}/{otherFiles.Count()}";


            // An unreadable or empty record is skipped by recursing forward until a readable file
            // or the end of the folder is reached. At the last file the method returns with the
            // old drawing left on the canvas.
            if (dataRecord == null && NextFile != null)
            {
                LoadFile(NextFile);
                return;
            }

            if (dataRecord == null)
            {
                return;
            }

            croot.Children.Clear();
            int lastDrsValue = -1;
            Polyline polyline = null;
            PointCollection points = null;
            // Only the first and third components of each coordinate are drawn, as canvas x and y;
            // the second component is ignored here.
            var minCarCoordinates = dataRecord.CarCoordinates.Min(i => i.Value[0]);
            var minCarCoordinates2 = dataRecord.CarCoordinates.Min(i => i.Value[2]);

            var maxCarCoordinates = dataRecord.CarCoordinates.Max(i => i.Value[0]);
            var maxCarCoordinates2 = dataRecord.CarCoordinates.Max(i => i.Value[2]);
            foreach (var rec in dataRecord.CarCoordinates)
            {
                // A new polyline starts on the first point and whenever the sector number changes,
                // so each sector gets its own coloured stroke.
                if (polyline == null || lastDrsValue != rec.CurrentSector)
                {
                    if (polyline != null)
                    {
                        // The first point of the new sector is also appended to the closing
                        // polyline, so adjacent strokes touch without a gap. For example, with
                        // sectors 1,1,2 the red line holds p0,p1,p2 and the orange line starts at
                        // p2.
                        points.Add(new Point(rec.Value[0] - minCarCoordinates + 200, rec.Value[2] - minCarCoordinates2 + 200));
                        croot.Children.Add(polyline);
                    }

                    polyline = new Polyline();
                    polyline.StrokeEndLineCap = PenLineCap.Round;
                    // Odd sector numbers are drawn red and even ones orange, so neighbouring
                    // sectors alternate.
                    polyline.Stroke = new SolidColorBrush(rec.CurrentSector % 2 == 1 ? Colors.Red : Colors.Orange);
                    polyline.StrokeThickness = (double)numTrackWidth.Value;
                    points = new PointCollection();
                    polyline.Points = points;
                }

                points.Add(new Point(rec.Value[0] - minCarCoordinates + 200, rec.Value[2] - minCarCoordinates2 + 200));
                lastDrsValue = rec.CurrentSector;
            }
            // The last polyline is never added inside the loop, so it is added here.
            if (polyline.Points.Any())
            {
                croot.Children.Add(polyline);
            }

            // Marks every sample. When consecutive samples are more than 15 apart, both ends of
            // the gap get small light-blue dots and the source point gets a 30-unit ring whose
            // tooltip shows the distance. All other samples get a 1-unit green dot.
            for (int i = 0; i < dataRecord.CarCoordinates.Count - 1; i++)
            {
                var sourceRecord = dataRecord.CarCoordinates[i];
                var distance = DataRecordBase.GetDistanceBetweenPoints(dataRecord.CarCoordinates[i], dataRecord.CarCoordinates[i + 1]);

                if (distance > 15)
                {
                    Ellipse ellipse = new Ellipse { Width = 4, Height = 4, Stroke = new SolidColorBrush(Colors.LightBlue) };
                    // Subtracting half the width centres the dot on the sample; a sample at the
                    // minimum x sits at 200, so its 4-unit dot starts at 198.
                    Canvas.SetLeft(ellipse, sourceRecord.Value[0] - minCarCoordinates + 200 - 2);
                    Canvas.SetTop(ellipse, sourceRecord.Value[2] - minCarCoordinates2 + 200 - 2);
                    Ellipse ellipse2 = new Ellipse { Width = 30, Height = 30, Stroke = new SolidColorBrush(Colors.LightBlue), Fill = new SolidColorBrush(Colors.Transparent) };
                    Canvas.SetLeft(ellipse2, sourceRecord.Value[0] - minCarCoordinates + 200 - 15);
                    Canvas.SetTop(ellipse2, sourceRecord.Value[2] - minCarCoordinates2 + 200 - 15);
                    ellipse2.ToolTip = distance.ToString("0.00");
                    croot.Children.Add(ellipse);
                    croot.Children.Add(ellipse2);
                    sourceRecord = dataRecord.CarCoordinates[i + 1];
                    Ellipse ellipse3 = new Ellipse { Width = 4, Height = 4, Stroke = new SolidColorBrush(Colors.LightBlue) };
                    Canvas.SetLeft(ellipse3, sourceRecord.Value[0] - minCarCoordinates + 200 - 2);
                    Canvas.SetTop(ellipse3, sourceRecord.Value[2] - minCarCoordinates2 + 200 - 2);
                    croot.Children.Add(ellipse3);
                }
                else
                {
                    Ellipse ellipse = new Ellipse { Width = 1, Height = 1, Stroke = new SolidColorBrush(Colors.Green) };
                    Canvas.SetLeft(ellipse, sourceRecord.Value[0] - minCarCoordinates + 200 - 0.5);
                    Canvas.SetTop(ellipse, sourceRecord.Value[2] - minCarCoordinates2 + 200 - 0.5);
                    croot.Children.Add(ellipse);
                }
            }

            // The canvas size is the coordinate range plus the 200 margin on both sides, e.g. an x
            // range of 1000 gives a width of 1400.
            croot.Width = maxCarCoordinates - minCarCoordinates + 400;
            croot.Height = maxCarCoordinates2 - minCarCoordinates2 + 400;

            // The layout is updated before `AutoFit` so the zoom uses the new canvas size.
            ZoomBorder.UpdateLayout();
            ZoomBorder.AutoFit();


        }

        private void ZoomBorder_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            LoadFile(PreviousFile);
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            LoadFile(NextFile);
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Deletes the file on disk only; the navigation state and the drawing are not reloaded
            // here.
            System.IO.File.Delete(CurrentFile);
        }

        /// <summary>
        /// Redraws with the new stroke width. The `IsLoaded` check keeps the value change raised
        /// during initialisation, before a file is loaded, from triggering a redraw.
        /// </summary>
        private void NumericUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (this.IsLoaded)
            {
                LoadFile(CurrentFile);
            }
        }
    }
}
