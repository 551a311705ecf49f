/*
 * Holds one editable glyph of a matrix font: on/off pixels stored sparsely by row, then column,
 * plus a size, a label and change notifications for data binding. SetPixel, Rows and the shift
 * methods all reach cells through GetPixel. Width and Height only bound what they visit. Cells
 * outside that area stay in Pixels, so shrinking and then re-growing a character shows the old
 * cells again.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using TaltaZa.Extensions;

namespace SimHub.Plugins.MatrixFonts
{
    public class MatrixChar : INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// Also raises Rows, since that view is rebuilt from Width and Height on each read.
        /// </summary>
        public int Width
        {
            get => width;
            set
            {
                if (width == value)
                {
                    return;
                }
                width = value;
                RaisePropertyChanged(nameof(Rows));
                RaisePropertyChanged(nameof(Width));
            }
        }

        public int Height
        {
            get => height;
            set
            {
                if (height == value)
                {
                    return;
                }
                height = value;
                RaisePropertyChanged(nameof(Rows));
                RaisePropertyChanged(nameof(Height));
            }
        }

        public bool Enabled
        {
            get => enabled;
            set
            {
                if (enabled == value)
                {
                    return;
                }
                enabled = value;
                RaisePropertyChanged(nameof(Enabled));
            }
        }

        public string Label
        {
            get => label;
            set
            {
                if (string.Equals(label, value))
                {
                    return;
                }

                label = value;
                RaisePropertyChanged(nameof(Label));
            }
        }

        /// <summary>
        /// Fetches the row for y, then the cell for x, through GetOrAdd with factories for empty
        /// entries, and stamps the pixel with x and y on each call.
        /// </summary>
        public CharPixel GetPixel(int x, int y)
        {
            CharPixel result = Pixels
               .GetOrAdd(y, () => new Dictionary<int, CharPixel>())
               .GetOrAdd(x, () => new CharPixel());
            result.X = x;
            result.Y = y;
            return result;
        }

        /// <summary>
        /// Each read yields Height new Row objects of Width pixels, top row first. The setter
        /// stores nothing; it only raises a notification so bound views re-read the grid.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<Row> Rows
        {
            get
            {
                for (int y = 0; y < Height; y++)
                {
                    var row = new Row();
                    for (int x = 0; x < Width; x++)
                    {
                        row.Pixels.Add(GetPixel(x, y));
                    }
                    yield return row;
                }
            }
            set
            {
                // A fresh iterator is never null, so Rows = null in Clear always reaches
                // RaisePropertyChanged.
                if (object.Equals(Rows, value))
                {
                    return;
                }
                RaisePropertyChanged(nameof(Rows));
            }
        }

        [JsonIgnore]
        public bool IsFixedSize
        {
            get => isFixedSize;
            internal set
            {
                if (isFixedSize == value)
                {
                    return;
                }
                isFixedSize = value;
                RaisePropertyChanged(nameof(IsFixedSize));
            }
        }

        private int width = 8;
        private int height = 8;
        private bool enabled;
        private string label;
        private bool isFixedSize;
        /// <summary>
        /// Public field, so Newtonsoft.Json serializes it; keyed by row y, then column x.
        /// </summary>
        public Dictionary<int, Dictionary<int, CharPixel>> Pixels = new Dictionary<int, Dictionary<int, CharPixel>>();

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region Methods

        public void SetPixel(int x, int y, bool status)
        {
            GetPixel(x, y).Enabled = status;
        }

        /// <summary>
        /// Drops every stored cell, then notifies Rows so views rebuild.
        /// </summary>
        internal void Clear()
        {
            Pixels = new Dictionary<int, Dictionary<int, CharPixel>>();
            Rows = null;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region Shift pixels

        /// <summary>
        /// x runs from Width - 1 down to 1 so column x - 1 is read before it is overwritten. With
        /// Width 8, column 7 takes 6, and so on until column 1 takes 0. Column 0 is then cleared
        /// and the old column 7 is lost.
        /// </summary>
        internal void ShiftRight()
        {
            for (int x = Width - 1; x > 0; x--)
            {
                for (int y = 0; y < Height; y++)
                {
                    this.SetPixel(x, y, this.GetPixel(x - 1, y).Enabled);
                }
            }
            for (int i = 0; i < Height; i++)
            {
                SetPixel(0, i, false);
            }
        }

        /// <summary>
        /// Mirror of ShiftRight: x rises so column x + 1 is copied before it is overwritten, and
        /// the last column is cleared.
        /// </summary>
        internal void ShiftLeft()
        {
            for (int x = 0; x < Width - 1; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    this.SetPixel(x, y, this.GetPixel(x + 1, y).Enabled);
                }
            }
            for (int i = 0; i < Height; i++)
            {
                SetPixel(Width - 1, i, false);
            }

        }

        /// <summary>
        /// y falls so the row above is copied before it is overwritten; row 0 is then cleared.
        /// </summary>
        internal void ShiftDown()
        {
            for (int x = 0; x < Width; x++)
            {
                for (int y = Height - 1; y > 0; y--)
                {
                    this.SetPixel(x, y, this.GetPixel(x, y - 1).Enabled);
                }
            }
            for (int i = 0; i < Width; i++)
            {
                SetPixel(i, 0, false);
            }

        }

        /// <summary>
        /// y rises so row y + 1 is copied first; the bottom row is cleared.
        /// </summary>
        internal void ShiftUp()
        {
            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height - 1; y++)
                {
                    this.SetPixel(x, y, this.GetPixel(x, y + 1).Enabled);
                }
            }
            for (int i = 0; i < Width; i++)
            {
                SetPixel(i, Height - 1, false);
            }

        }
        #endregion
    }
}
