using System;
using System.Collections.Generic;
using System.Drawing;

namespace TaltaZa.PngQuantitizer
{

    /// <summary>
    /// Represents a collection of colors and their pixel index
    /// </summary>
    public class QuantizedPalette
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QuantizedPalette"/> class.
        /// </summary>
        /// <param name="size">The size.</param>
        public QuantizedPalette(Int32 size)
        {
            // Colors starts empty and grows, while PixelIndex keeps size entries, all zero at
            // first. The private setter stops either being replaced from outside.
            Colors = new List<Color>();
            PixelIndex = new Int32[size];
        }

        /// <summary>
        /// Gets or sets the colors.
        /// </summary>
        /// <value>The colors.</value>
        public IList<Color> Colors
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the pixel index.
        /// </summary>
        /// <value>The pixel index.</value>
        public Int32[] PixelIndex
        {
            get;
            private set;
        }
    }
}
