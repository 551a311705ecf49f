namespace GameReaderCommon
{
    /// <summary>
    /// Base class for translating relative map coordinates into absolute ones.
    /// </summary>
    public class MapResolver
    {
        /// <summary>
        /// Gets the reference record used as the [0, 0] coordinate for translation.
        /// </summary>
        /// <returns>
        /// Data for the reference record.
        /// </returns>
        public virtual DataRecordBase GetReferenceMapRecord()
        {
            // Null means no reference record exists, so callers must handle null before using it
            // as the origin.
            return null;
        }

        /// <summary>
        /// Translates a relative coordinate into an absolute one.
        /// </summary>
        /// <param name="source">
        /// The input coordinate to be translated.
        /// </param>
        /// <returns>
        /// The[x, y] coordinate relative to the game map.
        /// </returns>
        public virtual double[] ToAbsoluteCoordinates(double[] source)
        {
            // Returns the same array instance, not a copy, so a caller that writes into the result
            // also changes its input; overrides that translate should return a new array.
            return source;
        }
    }
}
