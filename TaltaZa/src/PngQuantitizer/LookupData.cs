using System;
using System.Collections.Generic;
using System.Linq;

namespace TaltaZa.PngQuantitizer
{
    /// <summary>
    /// Represents a collection of lookup data.
    /// </summary>
    public class LookupData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LookupData"/> class.
        /// </summary>
        /// <param name="granularity">The granularity.</param>
        public LookupData(Int32 granularity)
        {
            //Init ourselves
            Lookups = new List<Lookup>();
            // All four dimensions have length granularity, so memory grows with its fourth power.
            // For example, 16 gives 65536 entries, all zero. A negative granularity makes the
            // allocation throw.
            Tags = new Int32[granularity, granularity, granularity, granularity];
        }

        /// <summary>
        /// Gets or sets the colors.
        /// </summary>
        /// <value>The colors.</value>
        public IList<Lookup> Lookups
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the tags.
        /// </summary>
        /// <value>The tags.</value>
        public Int32[,,,] Tags
        {
            get;
            private set;
        }
    }
}
