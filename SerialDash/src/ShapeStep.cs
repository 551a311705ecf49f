/*
 * Hold shape steps and dot-matrix characters: a ShapeStep lists points, and a MatrixChar stacks
 * rows of on/off columns and records its widest row.
 */
using System.Collections.Generic;
using System.Linq;

namespace SerialDash
{
    public class ShapeStep
    {
        public List<ShapePoint> Points;

        public ShapeStep(params ShapePoint[] points)
        {
            Points = points.ToList();
        }
    }

    public class MatrixCharRow
    {
        public List<bool> cols;

        public MatrixCharRow(params int[] values)
        {
            // Only 1 means on; 2 or -1 count as off.
            cols = values.Select(i => i == 1).ToList();
        }

        public MatrixCharRow(string values)
        {
            // Any non-space character marks a lit column: "X X" gives true, false, true.
            cols = values.Select(i => i != ' ').ToList();
        }
    }

    public class MatrixChar
    {
        public List<MatrixCharRow> Rows;
        public int CharWidth;
        public MatrixChar(params MatrixCharRow[] rows)
        {
            Rows = rows.ToList();
            // Rows may differ in length; an empty rows argument makes Max throw.
            CharWidth = Rows.Max(i => i.cols.Count);
        }
    }
}
