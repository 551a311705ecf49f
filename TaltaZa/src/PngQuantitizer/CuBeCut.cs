using System;

namespace TaltaZa.PngQuantitizer
{
    /// <summary>
    /// Cube cut Results
    /// </summary>
    public struct CubeCut
    {
        /// <param name="cutPoint">Where a cut occurred</param>
        /// <param name="result">Variance below cut</param>
        public CubeCut(Byte? cutPoint, Single result)
        {
            //Cut Point Provided
            Position = cutPoint;
            //Cut result
            Value = result;
        }
        /// <summary>
        /// Spot where the cut was made
        /// </summary>
        /// <remarks><para>Null when No cut has been made</para></remarks>
        public readonly Byte? Position;

        /// <summary>
        /// Lowest weight found during analysis
        /// </summary>
        public readonly Single Value;
    }
}
