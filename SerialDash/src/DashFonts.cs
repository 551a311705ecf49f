using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SerialDash
{
    /// <summary>
    /// Fonts and shapes of the 8x8 gear matrix: the built-in 4x5 font, the RPM shape drawn around
    /// the gear, and the legacy .matrixfont text files.
    /// </summary>
    public static class DashFonts
    {
        private static MatrixChar Char(params string[] rows) => new MatrixChar(rows.Select(i => new MatrixCharRow(i)).ToArray());

        public static readonly Dictionary<string, MatrixChar> DefaultFont = new Dictionary<string, MatrixChar>
        {
            { " ", Char("    ", "    ", "    ", "    ", "    ") },
            { "-", Char("    ", "    ", "XXXX", "    ", "    ") },
            { "0", Char(" XX ", "X  X", "X  X", "X  X", " XX ") },
            { "1", Char("  X ", " XX ", "  X ", "  X ", " XXX") },
            { "2", Char(" XX ", "X  X", "  X ", " X  ", "XXXX") },
            { "3", Char("XXX ", "   X", " XX ", "   X", "XXX ") },
            { "4", Char("X  X", "X  X", "XXXX", "   X", "   X") },
            { "5", Char("XXXX", "X   ", "XXX ", "   X", "XXX ") },
            { "6", Char(" XX ", "X   ", "XXX ", "X  X", " XX ") },
            { "7", Char("XXXX", "   X", "  X ", " X  ", " X  ") },
            { "8", Char(" XX ", "X  X", " XX ", "X  X", " XX ") },
            { "9", Char(" XX ", "X  X", " XXX", "   X", " XX ") },
            { "N", Char("X  X", "XX X", "X XX", "X  X", "X  X") },
            { "R", Char("XXX ", "X  X", "XXX ", "X X ", "X  X") },
            { "P", Char("XXX ", "X  X", "XXX ", "X   ", "X   ") },
        };

        /// <summary>
        /// The matrix border, one led a step: up the left column, along the top row, down the right
        /// column, so the RPM fills it around the gear printed at (2,2).
        /// </summary>
        public static readonly List<ShapeStep> MATRIX_SHAPE_RPM =
            Enumerable.Range(0, 8).Select(i => new ShapeStep(new ShapePoint(0, 7 - i)))
            .Concat(Enumerable.Range(1, 7).Select(i => new ShapeStep(new ShapePoint(i, 0))))
            .Concat(Enumerable.Range(1, 7).Select(i => new ShapeStep(new ShapePoint(7, i))))
            .ToList();

        /// <summary>
        /// A legacy font file: a line "[key]" starts a character, each line after it is a row of it
        /// (any character but a space lights a column). Blank lines before the next key are dropped.
        /// </summary>
        public static Dictionary<string, MatrixChar> GetFontFromFile(string fileName)
        {
            var result = new Dictionary<string, MatrixChar>();
            string key = null;
            var rows = new List<string>();
            foreach (var line in File.ReadAllLines(fileName).Concat(new[] { "[]" }))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    while (rows.Count > 0 && rows[rows.Count - 1].Trim() == "")
                        rows.RemoveAt(rows.Count - 1);
                    if (key != null && rows.Count > 0)
                        result[key] = Char(rows.ToArray());
                    key = line.Substring(1, line.Length - 2);
                    rows.Clear();
                }
                else if (key != null)
                {
                    rows.Add(line);
                }
            }
            return result;
        }
    }
}
