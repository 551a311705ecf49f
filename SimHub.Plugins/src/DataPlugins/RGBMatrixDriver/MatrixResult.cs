/*
 * Holds a sparse RGB image for an LED matrix: pixels sit in nested dictionaries keyed by column
 * then row, and any pixel not stored reads as transparent. All writes go through the indexer,
 * which grows Width and Height to cover the written cell and drops entries set to transparent.
 * Merge alpha-blends another result, shifted by that result's own position, over this one. ToArray
 * then flattens the image to the device grid, blended over black and scaled by brightness.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Newtonsoft.Json.Linq;

using PropertyChanged;

using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;
using SimHub.Plugins.MatrixFonts;

using TaltaZa;
using TaltaZa.Extensions;

using static SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixResult;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver
{
    [AddINotifyPropertyChangedInterface]
    public class MatrixResult : IEquatable<MatrixResult>, IMatrixFontPrintable
    {
        internal static MatrixResult Create() => new MatrixResult();

        public MatrixResult() { }
        

        /// <summary>
        /// Cached ARGB of Color.Transparent; the setter compares against this exact value, so only
        /// that color removes a pixel, while other zero-alpha colors are stored.
        /// </summary>
        private static readonly int transparent = Color.Transparent.ToArgb();

        /// <summary>
        /// Copies both dictionary levels so edits to the clone don't reach this instance; PositionX
        /// and PositionY are not copied and start at 0.
        /// </summary>
        public MatrixResult Clone() =>
            new MatrixResult() { Width = this.Width, Height = this.Height, Colors = this.Colors?.ToDictionary(i => i.Key, i => i.Value.ToDictionary(j => j.Key, j => j.Value)) };

        private void InitColors()
        {
            if (this.Colors == null)
                this.Colors = new Dictionary<int, Dictionary<int, Color>>(8);
        }
        /// <summary>
        /// Column index maps to a dictionary of row index to color; it stays null until the first
        /// visible pixel is written.
        /// </summary>
        private Dictionary<int, Dictionary<int, Color>> Colors { get;  set; }
        public int PositionX { get;  set; }

        public int PositionY { get;  set; }

        public Color this[int x, int y]
        {
            // A missing column, a missing row or null Colors all read as Color.Transparent.
            get => this.Colors?.GetValueOrDefault(x)?.GetValueOrDefault(y, Color.Transparent) ?? Color.Transparent;
            set
            {
                if (value.ToArgb() == transparent)
                {
                    // Clearing removes the entry; a column left empty stays in the outer
                    // dictionary.
                    this.Colors?.GetValueOrDefault(x)?.Remove(y);
                }
                else
                {
                    this.InitColors();
                    this.Colors.GetOrAdd(x, () => new Dictionary<int, Color>(16), false)[y] = value;
                }
                // Size grows on every write, transparent ones included, so writing (7,3) into an
                // empty result gives Width 8 and Height 4.
                this.Width = Math.Max(this.Width, x + 1);
                this.Height = Math.Max(this.Height, y + 1);
            }
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// Drops all pixels and sets the size directly, which can also shrink it.
        /// </summary>
        public void Clear(int width, int height)
        {
            this.Width = width;
            this.Height = height;
            this.Colors = null;
        }

        /// <summary>
        /// Uses the device's column and row counts, not Width and Height, in row-major order: with
        /// 8 columns, pixel (2,1) lands at index 10. Blending over black turns transparent cells
        /// black and darkens partly transparent ones before brightness is applied.
        /// </summary>
        internal Color[] ToArray(double brightness, DeviceKind deviceKind)
        {
            int width = MatrixContainerBase.GetDeviceColumns(deviceKind);
            int height = MatrixContainerBase.GetDeviceRows(deviceKind);
            var colors = new Color[width * height];

            for (int y = 0; y < height; ++y)
                for (int x = 0; x < width; ++x)
                    colors[y * width + x] = this.Brightness(Alphablend(Color.Black, this[x, y]), brightness);

            return colors;
        }

        internal void ChangeBrightness(double brightness)
        {
            if (this.Colors == null)
                return;
            foreach (var row in this.Colors)
                foreach (var e in row.Value.ToList())
                {
                    row.Value[e.Key] = this.Brightness(e.Value, brightness);
                }
        }

        private Color Brightness(Color color, double brightness) =>
            ColorBrightness.ApplyBrightness(color, brightness);

        public void Fill(int width, int height, Color color)
        {
           this.Fill(0, 0, width, height, color);
        }

        /// <summary>
        /// Only pixels stored in the other result are blended, so its empty cells leave this one
        /// unchanged; this result's own position is not used.
        /// </summary>
        public void Merge(MatrixResult MatrixResult)
        {
            // Blending a color with transparent returns it unchanged, so this write only grows the
            // size to the other result's far corner: a 4x2 result at (2,3) makes this at least
            // 6x5.
            this[MatrixResult.Width + MatrixResult.PositionX - 1, MatrixResult.Height + MatrixResult.PositionY - 1] = Alphablend(this[MatrixResult.Width + MatrixResult.PositionX - 1, MatrixResult.Height + MatrixResult.PositionY - 1], Color.Transparent);

            if (MatrixResult.Colors != null)
                foreach (var row in MatrixResult.Colors)
                    foreach (var pixel in row.Value)
                    {
                        var bgc = this[row.Key + MatrixResult.PositionX, pixel.Key + MatrixResult.PositionY];
                        var fgc = pixel.Value;
                        this[row.Key + MatrixResult.PositionX, pixel.Key + MatrixResult.PositionY] = Alphablend(bgc, fgc);
                   }
        }

        /// <summary>
        /// Changes only the reported size; pixels outside it stay stored.
        /// </summary>
        public void SetSize(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        public static Color Alphablend(Color BackGround, Color ForeGround)
        {
            if (ForeGround.A == 0)
                return BackGround;
            if (BackGround.A == 0)
                return ForeGround;
            if (ForeGround.A == 255)
                return ForeGround;

            // Weight is alpha+1 and the complement is 255 minus the weight; + binds tighter than
            // >>, so the whole sum is shifted. With alpha 127, red 200 over red 100 gives (128*200
            // + 127*100) >> 8 = 149.
            int foregroundWeight = System.Convert.ToInt32(ForeGround.A) + 1;

            int blue = foregroundWeight * ForeGround.B + (255 - foregroundWeight) * BackGround.B >> 8;
            int green = foregroundWeight * ForeGround.G + (255 - foregroundWeight) * BackGround.G >> 8;
            int red = foregroundWeight * ForeGround.R + (255 - foregroundWeight) * BackGround.R >> 8;
            // Keeps the foreground alpha unless the background is opaque.
            int alpha = ForeGround.A;
            if (BackGround.A == 255)
                alpha = 255;
            if (alpha > 255)
                alpha = 255;
            if (red > 255)
                red = 255;
            if (green > 255)
                green = 255;
            if (blue > 255)
                blue = 255;
            return Color.FromArgb(Math.Abs(alpha), Math.Abs(red), Math.Abs(green), Math.Abs(blue));
        }

        public bool Equals(MatrixResult other)
        {
            // Size, position and stored-pixel count must match first; two null maps compare equal,
            // but a null map against an allocated empty one does not.
            var result = other != null && other.Width == this.Width && other.Height == this.Height && other.PositionX == this.PositionX && other.PositionY == this.PositionY && other.Colors?.Sum(i => i.Value.Count()) == this.Colors?.Sum(i => i.Value.Count());
            if (result)
            {
                // Compares every cell within Width by Height by ARGB, reading missing cells as
                // transparent.
                if (this.Colors?.Count > 0)
                {
                    for (int x = 0; x < this.Width; x++)
                    {
                        for (int y = 0; y < this.Height; y++)
                        {
                            if (other[x, y].ToArgb() != this[x, y].ToArgb())
                                return false;
                        }
                    }
                }
            }
            return result;
        }

        public void SetPixel(int x, int y, Color value) =>
            this[x, y] = value;

        /// <summary>
        /// Writes through the indexer, so filling with transparent clears the rectangle and the
        /// size still grows to its far corner.
        /// </summary>
        internal void Fill(int positionX, int positionY, int width, int height, Color color)
        {
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    this[positionX + x, positionY + y] = color;
                }
            }
        }
    }
}
