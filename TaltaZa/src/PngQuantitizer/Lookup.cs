using System;
using System.Linq;

namespace TaltaZa.PngQuantitizer
{
    /// <summary>
    /// Represents a lookup value
    /// </summary>
    public class Lookup
    {
        /// <summary>
        /// Channels are Int32 rather than Byte and no range is enforced, so values outside 0 to 255
        /// are stored as given.
        /// </summary>
        private Int32 _alpha;
        private Int32 _red;
        private Int32 _green;
        private Int32 _blue;

        /// <summary>
        /// Gets or sets the alpha.
        /// </summary>
        /// <value>The alpha.</value>
        public Int32 Alpha
        {
            get { return _alpha; }
            set { _alpha = value; }
        }

        /// <summary>
        /// Gets or sets the red.
        /// </summary>
        /// <value>The red.</value>
        public Int32 Red
        {
            get { return _red; }
            set { _red = value; }
        }

        /// <summary>
        /// Gets or sets the green.
        /// </summary>
        /// <value>The green.</value>
        public Int32 Green
        {
            get { return _green; }
            set { _green = value; }
        }

        /// <summary>
        /// Gets or sets the blue.
        /// </summary>
        /// <value>The blue.</value>
        public Int32 Blue
        {
            get { return _blue; }
            set { _blue = value; }
        }
    }
}
