using System;
using System.Collections.Generic;

namespace SerialDash
{
    /// <summary>
    /// Content of a dash's 8x8 gear led matrix, column X and row Y from the top left; sent as one
    /// byte a row (bit X lights column X) with its rotation and intensity.
    /// </summary>
    public class GearMatrix
    {
        private readonly bool[,] leds = new bool[8, 8];

        public int Rotations { get; set; }
        public int Intensity { get; set; }

        public void Clear()
        {
            lock (leds) Array.Clear(leds, 0, leds.Length);
        }

        private void Set(int x, int y)
        {
            if (x >= 0 && x < 8 && y >= 0 && y < 8)
                leds[x, y] = true;
        }

        /// <summary>
        /// Each character is drawn from its font entry (keyed by the character), then the next one
        /// starts one column after it; a character the font lacks is skipped.
        /// </summary>
        public void Print(int x, int y, string text, Dictionary<string, MatrixChar> font)
        {
            lock (leds)
            {
                foreach (char c in text ?? "")
                {
                    if (!font.TryGetValue(c.ToString(), out MatrixChar chr) && !font.TryGetValue(c.ToString().ToUpperInvariant(), out chr))
                        continue;
                    for (int row = 0; row < chr.Rows.Count; row++)
                        for (int col = 0; col < chr.Rows[row].cols.Count; col++)
                            if (chr.Rows[row].cols[col])
                                Set(x + col, y + row);
                    x += chr.CharWidth + 1;
                }
            }
        }

        /// <summary>
        /// Lights the points of the first steps of the shape: ratio 0 none, 1 all of them.
        /// </summary>
        public void DrawShape(List<ShapeStep> shape, float ratio, int x, int y)
        {
            int steps = (int)Math.Round(Math.Max(0, Math.Min(1, ratio)) * shape.Count);
            lock (leds)
                for (int i = 0; i < steps; i++)
                    foreach (var point in shape[i].Points)
                        Set(x + point.X, y + point.Y);
        }

        public byte[] GetRows()
        {
            var rows = new byte[8];
            lock (leds)
                for (int y = 0; y < 8; y++)
                    for (int x = 0; x < 8; x++)
                        if (leds[x, y])
                            rows[y] |= (byte)(1 << x);
            return rows;
        }
    }
}
