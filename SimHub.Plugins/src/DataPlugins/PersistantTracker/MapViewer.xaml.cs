/*
 * A window for track maps. Given one gzip JSON record file, LoadFile renders every *.tm.gz record
 * in the same folder to a PNG beside it. It then aggregates those records into one record saved as
 * aggregated.png, and finally shows the given file's map in the img element. Render is the one
 * drawing routine shared by all three outputs and fixes the colours, path widths, start line,
 * margin and point drawing.
 */
#region References

using GameReaderCommon;

using SimHub.Plugins.MapRenderer;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using TaltaZa;
#endregion

namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    /// <summary>
    /// Interaction logic for MapViewer.xaml
    /// </summary>
    public partial class MapViewer : Window
    {
        public MapViewer()
        {
            InitializeComponent();
        }
        public void LoadFile(string fileName)
        {
            var dir = Path.GetDirectoryName(fileName);
            // Only *.tm.gz files are collected. The file passed in is still displayed even if it
            // does not match this pattern, but in that case it is not part of the aggregate.
            var files = Directory.GetFiles(dir, "*.tm.gz");

            var records = new List<DataRecord>();
            foreach (var file in files)
            {
                var data = file.FromJsonGZipFile<DataRecord>();
                var bitmap = Render(data);
                // FileMode.Create overwrites any existing image. For example, lap.tm.gz is written
                // as lap.tm.gz.png.
                using (var bitmapStream = new FileStream(file + ".png", FileMode.Create))
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));

                    encoder.Save(bitmapStream);
                    bitmapStream.Close();
                }
                records.Add(data);
            }

            var aggregatedData = DataRecord.Aggregate(records, 1, 3, 1000, 50);

            var aggregatedBitmap = Render(aggregatedData.Result);
            // Each run overwrites the aggregated.png file in the same folder.
            using (var bitmapStream = new FileStream(dir + @"\aggregated.png", FileMode.Create))
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(aggregatedBitmap));

                encoder.Save(bitmapStream);
                bitmapStream.Close();
            }
            // The displayed file is read from disk again rather than taken from records.
            var recordBitmap = Render(fileName.FromJsonGZipFile<DataRecord>());
            this.img.Source = recordBitmap;
        }
        private static BitmapSource Render(DataRecordBase record)
        {
            var renderer =
                new ImageMapRenderer(record)
                {
                    TrackColor = Colors.Red,
                    TrackBorderColor = Colors.White,
                    AlternateSectorColor = Colors.Blue,

                    InnerPathWidth = Math.Max(0, 4),
                    OuterPathWidth = Math.Max(0, 2),

                    MinimumInnerPathWidth = Math.Max(0, 4),
                    MinimumOuterPathWidth = Math.Max(0, 2)
                };
            renderer.StartLineStyle = new SeparatorStyle
            {
                Width = 5,
                Height = 20,               
                Color = Colors.Red
            };
            renderer.Margin = 20;


            renderer.EnableShadow = false;
            renderer.DrawPoints = true;
            // Math.Max on two constants gives 4, so points are drawn with radius 4.0.
            double pointRadius = Math.Max(1, 4) * 1.0;
            var result = (BitmapSource)renderer.GetMap(pointRadius);
            // Freezing makes the bitmap read-only, which lets WPF use it from any thread.
            result.Freeze();
            return result;
        }
    }
}
