using System;
using System.Collections.Generic;
using System.Drawing;

namespace SimHub.BitmapDisplay.Core
{
    /// <summary>
    /// Finds the parts of a 16-bit-per-pixel frame that changed since the previous one, so a display
    /// can be sent only those. The frame is compared in square tiles; changed tiles next to each other
    /// on a tile row are joined, and equal spans on consecutive tile rows are joined into one area.
    /// </summary>
    public class ChangeDetector16Bits
    {
        public class ChangedArea
        {
            public Rectangle Rect { get; set; }
        }

        private readonly ushort[] previous;
        private readonly bool[,] changedTiles;

        public ChangeDetector16Bits(int width, int height, int tileSize = 32)
        {
            Width = width;
            Height = height;
            TileSize = tileSize;
            previous = new ushort[width * height];
            changedTiles = new bool[TilesY, TilesX];
        }

        public int Width { get; }

        private int Height { get; }

        private int TileSize { get; }

        private int TilesX => (Width + TileSize - 1) / TileSize;

        private int TilesY => (Height + TileSize - 1) / TileSize;

        /// <summary>
        /// Compares the frame (Width * Height pixels of 2 bytes, rows from the top) with the
        /// previous one and keeps it as the new previous frame.
        /// </summary>
        public unsafe void Compare(IntPtr frame)
        {
            var pixels = (ushort*)frame;
            Array.Clear(changedTiles, 0, changedTiles.Length);
            for (int y = 0; y < Height; y++)
            {
                var row = y * Width;
                var tileY = y / TileSize;
                for (int x = 0; x < Width; x++)
                {
                    var value = pixels[row + x];
                    if (previous[row + x] != value)
                    {
                        previous[row + x] = value;
                        changedTiles[tileY, x / TileSize] = true;
                    }
                }
            }
        }

        /// <summary>
        /// The changed areas found by the last Compare, clipped to the frame.
        /// </summary>
        public List<ChangedArea> GetChangedRegions()
        {
            var result = new List<ChangedArea>();
            var open = new List<Rectangle>();
            for (int ty = 0; ty < TilesY; ty++)
            {
                var spans = new List<Rectangle>();
                for (int tx = 0; tx < TilesX; tx++)
                {
                    if (!changedTiles[ty, tx])
                        continue;
                    var start = tx;
                    while (tx + 1 < TilesX && changedTiles[ty, tx + 1])
                        tx++;
                    spans.Add(Clip(new Rectangle(start * TileSize, ty * TileSize, (tx - start + 1) * TileSize, TileSize)));
                }

                var next = new List<Rectangle>();
                foreach (var span in spans)
                {
                    var above = open.FindIndex(r => r.X == span.X && r.Width == span.Width && r.Bottom == span.Y);
                    if (above >= 0)
                    {
                        var r = open[above];
                        open.RemoveAt(above);
                        next.Add(new Rectangle(r.X, r.Y, r.Width, span.Bottom - r.Y));
                    }
                    else
                    {
                        next.Add(span);
                    }
                }
                foreach (var r in open)
                    result.Add(new ChangedArea { Rect = r });
                open = next;
            }
            foreach (var r in open)
                result.Add(new ChangedArea { Rect = r });
            return result;
        }

        private Rectangle Clip(Rectangle r)
        {
            return Rectangle.Intersect(r, new Rectangle(0, 0, Width, Height));
        }
    }
}
