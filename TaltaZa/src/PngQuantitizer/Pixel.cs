using System;

namespace TaltaZa.PngQuantitizer
{
    /// <summary>
    /// Represents a pixel.
    /// </summary>
    public struct Pixel
    {
        /// <summary>
        /// Each channel is a Byte, so values are limited to 0 to 255.
        /// </summary>
        private Byte _alpha;
        private Byte _red;
        private Byte _green;
        private Byte _blue;

        /// <summary>
        /// Initializes a new instance of the <see cref="Pixel"/> struct.
        /// </summary>
        /// <param name="alpha">The alpha.</param>
        /// <param name="red">The red.</param>
        /// <param name="green">The green.</param>
        /// <param name="blue">The blue.</param>
        public Pixel(Byte alpha, Byte red, Byte green, Byte blue)
            : this()
        {
            // The this() call above zeroes every field first. Without it the compiler rejects
            // calling property setters in a struct constructor before all backing fields are
            // assigned.
            Alpha = alpha;
            Red = red;
            Green = green;
            Blue = blue;
        }

        /// <summary>
        /// Gets or sets the alpha.
        /// </summary>
        /// <value>The alpha.</value>
        public Byte Alpha
        {
            get { return _alpha; }
            set { _alpha = value; }
        }

        /// <summary>
        /// Gets or sets the red.
        /// </summary>
        /// <value>The red.</value>
        public Byte Red
        {
            get { return _red; }
            set { _red = value; }
        }

        /// <summary>
        /// Gets or sets the green.
        /// </summary>
        /// <value>The green.</value>
        public Byte Green
        {
            get { return _green; }
            set { _green = value; }
        }

        /// <summary>
        /// Gets or sets the blue.
        /// </summary>
        /// <value>The blue.</value>
        public Byte Blue
        {
            get { return _blue; }
            set { _blue = value; }
        }
    }
}
