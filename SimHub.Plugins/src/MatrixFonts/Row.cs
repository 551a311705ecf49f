/*
 * Groups one row of pixels for the MatrixChar Rows view.
 */
using System.Collections.Generic;

namespace SimHub.Plugins.MatrixFonts
{
    public class Row
    {
        public IList<CharPixel> Pixels { get; } = new List<CharPixel>();
    }
}
