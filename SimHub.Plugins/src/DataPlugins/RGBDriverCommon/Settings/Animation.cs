/*
 * Holds an editable LED-matrix animation: an Animation owns an ordered list of Frames, and each
 * Frame keeps a sparse row-then-column dictionary of Pixels that it creates as they are first
 * read. Frames added to the Animation get a back-reference to it, and they need it for grid size,
 * enumeration, flood fill and serialization. Changing Rows or Columns asks every frame to
 * re-announce its Rows so bound views rebuild at the new size. Import and Export go through JSON
 * files, with pixel maps packed into one string by a custom converter. Playback picks a frame by
 * time, looping over the sum of frame durations.
 */
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.PSP;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings
{
    public class Animation : INotifyPropertyChanged
    {
        public ObservableCollection<Frame> Frames { get; } = new ObservableCollection<Frame>();
        /// <summary>
        /// Grid width in pixels. It defaults to 8 and is shared by all frames through their
        /// Animation reference.
        /// </summary>
        private int columns = 8;
        public int Columns
        {
            get => columns; set
            {

                if (this.columns == value) return;

                // The field is stored before frames are invalidated, so views that re-read
                // Frame.Rows already see the new width.
                this.columns = value;
                OnColumnsChanged();
                NotifyPropertyChanged(nameof(Columns));
            }
        }
        private int rows = 8;
        public int Rows
        {
            get => rows; set
            {
                if (this.rows == value) return;

                this.rows = value;
                OnRowsChanged();
                NotifyPropertyChanged(nameof(Rows));
            }
        }
        public Animation()
        {
            this.Frames.CollectionChanged += Frames_CollectionChanged;
        }

        /// <summary>
        /// Only added items are handled, which gives every frame inserted by any route its owner.
        /// Removed frames keep their old reference.
        /// </summary>
        private void Frames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var newFrame in e.NewItems.OfType<Frame>())
                {
                    newFrame.Animation = this;
                }
            }
        }

        Color penColor = Color.Red;
        public Color PenColor
        {
            get => penColor; set
            {
                if (penColor == value) return;
                penColor = value;
                NotifyPropertyChanged(nameof(PenColor));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Export(string filename)
        {
            this.ToJsonFile(filename);
        }

        /// <summary>
        /// Does nothing when the file is missing, so the current animation stays as it is.
        /// </summary>
        public void ImportIfExists(string filename)
        {
            if (File.Exists(filename))
            {
                Import(filename);
            }
        }

        /// <summary>
        /// Size is applied before the frames are replaced, so the old frames are invalidated first.
        /// The selection then falls to the first loaded frame, because FrameId is not serialized
        /// and a fresh id is made on load.
        /// </summary>
        public void Import(string filename)
        {
            var animation = filename.FromJsonFile<Animation>();
            this.Columns = animation.Columns;
            this.Rows = animation.Rows;
            this.Frames.Clear();
            foreach (var frame in animation.Frames)
            {
                frame.Animation = this;
                this.Frames.Add(frame);
            }
            this.SelectedFrame = Frames.FirstOrDefault();
        }

        /// <summary>
        /// Builds a single-frame 4x5 animation from a file read as a PSPSaveFile. The first 20 Leds
        /// entries are read as colours by prefixing their HexString with '#'.
        /// </summary>
        internal void ImportLM(string fileName)
        {
            this.Rows = 5;
            this.Columns = 4;
            this.Frames.Clear();

            var frame = new Frame();

            var save = fileName.FromJsonFile<PSPSaveFile>();
            var colors = new List<Color>();
            // The cell at x,y takes the colour whose 1-based index is map[x + y * 4]. For example,
            // x=1,y=0 reads map[1]=6, so it uses colors[5].
            var map = new int[] { 5, 6, 9, 10, 4, 7, 8, 11, 3, 14, 13, 12, 2, 15, 16, 17, 1, 20, 19, 18 };
            for (int i = 0; i < 20; i++)
            {
                colors.Add(ColorTranslator.FromHtml("#" + save.Leds[i].HexString));
            }


            for (int x = 0; x < 4; x++)
            {
                for (int y = 0; y < 5; y++)
                {
                    frame.GetPixel(x, y).Color = colors[map[x + y * 4] - 1];
                }
            }

            this.Frames.Add(frame);
            this.SelectedFrame = Frames.FirstOrDefault();
        }

        public void OnColumnsChanged()
        {
            RebuildFrames();
        }

        public void OnRowsChanged()
        {
            RebuildFrames();
        }

        /// <summary>
        /// Pixel data is not resized or trimmed here. Frames only raise a change notice, and pixels
        /// outside the grid are dropped at serialization time.
        /// </summary>
        private void RebuildFrames()
        {
            foreach (var f in this.Frames)
            {
                f.InvalidateSize();
            }
        }

        DrawMode drawMode;
        [JsonIgnore]
        public DrawMode DrawMode
        {
            get => drawMode;
            set
            {
                if (drawMode == value) return;
                this.drawMode = value;
                NotifyPropertyChanged(nameof(this.DrawModePen));
                NotifyPropertyChanged(nameof(this.DrawModeOneByOne));
                NotifyPropertyChanged(nameof(this.DrawModeFloodFill));
                NotifyPropertyChanged(nameof(this.DrawModeEraser));
                NotifyPropertyChanged(nameof(this.DrawModeColorPicker));
                NotifyPropertyChanged(nameof(this.DrawMode));
            }
        }
        [JsonIgnore]
        public bool DrawModePen
        {
            get => this.DrawMode == DrawMode.Pen;
            // These setters act like radio buttons. Setting true switches the mode, while setting
            // false when the mode is already active leaves it unchanged and only re-raises the
            // notice.
            set
            {
                if (this.DrawModePen == value)
                    return;
                if (value)
                    this.DrawMode = DrawMode.Pen;
                NotifyPropertyChanged(nameof(this.DrawModePen));
            }
        }
        [JsonIgnore]
        public bool DrawModeOneByOne
        {
            get => this.DrawMode == DrawMode.OneByOne;
            set
            {
                if (this.DrawModeOneByOne == value)
                    return;
                if (value)
                    this.DrawMode = DrawMode.OneByOne;
                NotifyPropertyChanged(nameof(this.DrawModeOneByOne));
            }
        }

        [JsonIgnore]
        public bool DrawModeFloodFill
        {
            get => this.DrawMode == DrawMode.FloodFill;
            set
            {
                if (this.DrawModeFloodFill == value)
                    return;
                if (value)
                    this.DrawMode = DrawMode.FloodFill;
                NotifyPropertyChanged(nameof(this.DrawModeFloodFill));
            }
        }
        [JsonIgnore]
        public bool DrawModeEraser
        {
            get => this.DrawMode == DrawMode.Eraser;
            set
            {
                if (this.DrawModeEraser == value)
                    return;
                if (value)
                    this.DrawMode = DrawMode.Eraser;
                NotifyPropertyChanged(nameof(this.DrawModeEraser));
            }
        }
        [JsonIgnore]
        public bool DrawModeColorPicker
        {
            get => this.DrawMode == DrawMode.ColorPicker;
            set
            {
                if (this.DrawModeColorPicker == value)
                    return;
                if (value)
                    this.DrawMode = DrawMode.ColorPicker;
                NotifyPropertyChanged(nameof(this.DrawModeColorPicker));
            }
        }

        [JsonIgnore]
        public int TotalDuration => this.Frames.Sum(i => i.FrameDuration);

        /// <summary>
        /// Loops playback: the time is reduced modulo the total, and then durations are added until
        /// the running sum passes it. With durations 100, 200 and 50 (total 350), 420 becomes 70
        /// and gives the first frame, while 150 gives the second, because 100+200 &gt; 150. It
        /// returns null when there are no frames or the total is not positive.
        /// </summary>
        public Frame GetFrameAt(int milliseconds)
        {
            var total = this.TotalDuration;
            if (total <= 0)
                return null;

            milliseconds = milliseconds % total;
            var i = 0;
            foreach (var frame in this.Frames)
            {
                if (i + frame.FrameDuration > milliseconds)
                {
                    return frame;
                }
                i += frame.FrameDuration;
            }

            return null;

        }

        Guid selectedFrameId;
        [JsonIgnore]
        public Guid SelectedFrameId
        {
            get => selectedFrameId;
            set
            {
                if (selectedFrameId == value) return;
                this.selectedFrameId = value;
                NotifyPropertyChanged(nameof(this.SelectedFrame));
                NotifyPropertyChanged(nameof(this.SelectedFrameId));
            }
        }
        [JsonIgnore]
        public Frame SelectedFrame
        {
            get =>
                this.Frames.FirstOrDefault(i => i.FrameId == this.SelectedFrameId)
                ?? this.Frames.FirstOrDefault();
            set
            {
                // A null value keeps the old id, so selection cannot be cleared this way, and only
                // the notice is raised.
                if (value != null)
                    this.SelectedFrameId = value.FrameId;
                NotifyPropertyChanged(nameof(this.SelectedFrame));
            }
        }


    }



    public class Frame : INotifyPropertyChanged
    {
        Animation animation;
        [JsonIgnore]
        public Animation Animation
        {
            get => animation;
            internal set
            {
                if (Object.Equals(this.animation, value)) return;
                this.animation = value;
                NotifyPropertyChanged(nameof(this.Animation));
            }
        }

        [JsonIgnore]
        public Guid FrameId = Guid.NewGuid();

        [JsonConverter(typeof(FrameColorsConverter))]
        public Dictionary<int, Dictionary<int, Pixel>> Colors { get; } = new Dictionary<int, Dictionary<int, Pixel>>();

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            foreach (var cols in this.Colors.ToList())
            {
                if (cols.Key >= this.Animation.Rows)
                {
                    this.Colors.Remove(cols.Key);
                    continue;
                }
                foreach (var rows in cols.Value.ToList())
                {
                    if (rows.Key >= this.Animation.Columns)
                    {
                        cols.Value.Remove(rows.Key);
                        continue;
                    }
                    if ((rows.Value.Color.A) == 0)
                    {
                        cols.Value.Remove(rows.Key);
                    }
                }
                if (cols.Value.Count == 0)
                    this.Colors.Remove(cols.Key);

            }
        }

        /// <summary>
        /// Missing cells are created as transparent, so reading a pixel also allocates it. X and Y
        /// are reassigned on every call because they are not serialized and are otherwise left at 0
        /// on loaded pixels.
        /// </summary>
        public Pixel GetPixel(int x, int y)
        {
            var result = this.Colors.GetOrAdd(y, () => new Dictionary<int, Pixel>()).GetOrAdd(x, () => new Pixel { Color = Color.Transparent });
            result.X = x;
            result.Y = y;
            return result;
        }

        private void SetPixel(int x, int y, Color replacementColor)
        {
            var p = this.GetPixel(x, y);
            p.Color = replacementColor;
        }

        /// <summary>
        /// Packs the whole map into one JSON string of entries "row,column,colour" joined by ';'.
        /// </summary>
        public class FrameColorsConverter : JsonConverter<Dictionary<int, Dictionary<int, Pixel>>>
        {
            public override void WriteJson(JsonWriter writer, Dictionary<int, Dictionary<int, Pixel>> value, JsonSerializer serializer)
            {
                var builder = new System.Text.StringBuilder();
                foreach (var cols in value)
                {
                    foreach (var rows in cols.Value)
                    {
                        if (builder.Length > 0)
                            builder.Append(";");
                        builder.Append(cols.Key);
                        builder.Append(",");
                        builder.Append(rows.Key);
                        builder.Append(",");
                        builder.Append(ColorHelper.ToHtmlName(rows.Value.Color));
                    }
                }
                writer.WriteValue(builder.ToString());
            }

            public override Dictionary<int, Dictionary<int, Pixel>> ReadJson(JsonReader reader, Type objectType, Dictionary<int, Dictionary<int, Pixel>> existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                if (existingValue == null)
                    existingValue = new Dictionary<int, Dictionary<int, Pixel>>();

                // A null reader value means the token is not a plain value such as the packed
                // string, so the dictionary is populated from the JSON structure instead.
                if (reader.Value is null)
                {
                    serializer.Populate(reader, existingValue);
                }
                else
                {
                    foreach (var i in reader.Value.ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // Each entry must have at least three comma parts, with integers first.
                        // Otherwise int.Parse or the indexer throws. Later entries for the same
                        // cell overwrite earlier ones.
                        var l = i.Split(new[] { ',' });
                        var cols = int.Parse(l[0]);
                        var rows = int.Parse(l[1]);
                        var color = ColorTranslator.FromHtml(l[2]);
                        var px = existingValue
                            .GetOrAdd(cols, () => new Dictionary<int, Pixel>())
                            .GetOrAdd(rows, () => new Pixel());
                        px.Color = color;
                    }
                }

                return existingValue;
            }
        }

        /// <summary>
        /// Milliseconds the frame is shown during playback. It defaults to 100 and is summed by
        /// Animation.TotalDuration.
        /// </summary>
        int frameDuration = 100;
        public int FrameDuration
        {
            get => frameDuration; set
            {
                if (frameDuration == value) return;
                frameDuration = value;
                NotifyPropertyChanged(nameof(this.FrameDuration));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares by ARGB value, because System.Drawing.Color equality also compares whether a
        /// colour is named, so equal-looking colours could otherwise fail to match.
        /// </summary>
        private static bool ColorMatch(Pixel a, Color b)
        {
            return (a.Color.ToArgb() == b.ToArgb());
        }

        /// <summary>
        /// Scanline fill: each dequeued point fills left from itself and right from x+1 while
        /// pixels match the start colour, and it queues matching cells directly above and below.
        /// Points can be queued more than once, so the match check on dequeue skips cells that have
        /// already been filled.
        /// </summary>
        public void FloodFill(Pixel start, Color replacementColor)
        {
            // Without this early return, filled cells would still match the target and the fill
            // would never terminate.
            if (ColorMatch(start, replacementColor))
                return;

            // Bounds come from the owning Animation, so pixels outside the current grid are
            // neither read nor painted.
            int rows = this.Animation.Rows;
            int cols = this.Animation.Columns;
            var targetColor = start.Color;

            var q = new Queue<Point>();
            q.Enqueue(new Point(start.X, start.Y));
            while (q.Count > 0)
            {
                Point n = q.Dequeue();
                if (!ColorMatch(GetPixel(n.X, n.Y), targetColor)) continue;
                Point w = n, e = new Point(n.X + 1, n.Y);
                while (w.X >= 0 && ColorMatch(GetPixel(w.X, w.Y), targetColor))
                {
                    SetPixel(w.X, w.Y, replacementColor);
                    if (w.Y > 0 && ColorMatch(GetPixel(w.X, w.Y - 1), targetColor))
                        q.Enqueue(new Point(w.X, w.Y - 1));
                    if (w.Y < rows - 1 && ColorMatch(GetPixel(w.X, w.Y + 1), targetColor))
                        q.Enqueue(new Point(w.X, w.Y + 1));
                    w.X--;
                }
                while (e.X <= cols - 1 && ColorMatch(GetPixel(e.X, e.Y), targetColor))
                {
                    SetPixel(e.X, e.Y, replacementColor);
                    if (e.Y > 0 && ColorMatch(GetPixel(e.X, e.Y - 1), targetColor))
                        q.Enqueue(new Point(e.X, e.Y - 1));
                    if (e.Y < rows - 1 && ColorMatch(GetPixel(e.X, e.Y + 1), targetColor))
                        q.Enqueue(new Point(e.X, e.Y + 1));
                    e.X++;
                }
            }
        }


        /// <summary>
        /// Tells bindings that Rows changed, so they re-enumerate it with the owner's new
        /// dimensions.
        /// </summary>
        internal void InvalidateSize()
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Rows)));
        }

        [JsonIgnore]
        public IEnumerable<Row> Rows
        {
            get
            {
                for (int y = 0; y < this.Animation.Rows; y++)
                {
                    var r = new Row();
                    for (int x = 0; x < this.Animation.Columns; x++)
                    {
                        r.Pixels.Add(this.GetPixel(x, y));
                    }
                    yield return r;
                }
            }
        }

        /// <summary>
        /// Only pixels already in the dictionary are reset. Unallocated ones already read as
        /// transparent through GetPixel.
        /// </summary>
        internal void Clear()
        {
            foreach (var cols in this.Colors)
            {
                foreach (var rows in cols.Value)
                {
                    rows.Value.Color = Color.Transparent;
                }
            }
        }
    }
    public class Row
    {
        public IList<Pixel> Pixels { get; } = new List<Pixel>();
    }

    public class Pixel : INotifyPropertyChanged
    {
        Color color;
        /// <summary>
        /// A default (empty) Color is omitted when this object is serialized by Newtonsoft.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Color Color
        {
            get => color; set
            {
                if (this.color == value) return;
                this.color = value;
                NotifyPropertyChanged(nameof(this.Color));
            }
        }
        [JsonIgnore]
        public int X = 0;
        [JsonIgnore]
        public int Y = 0;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
