namespace LanleLio.Mapper
{
    /// <summary>
    /// Defines the mapping kind of a single mapping entry
    /// </summary>
    public enum MappingKind
    {
        /// <summary>
        /// Null, not initialized
        /// </summary>
        None,

        /// <summary>
        /// Map to a LED
        /// </summary>
        Led,

        /// <summary>
        /// Map to a button
        /// </summary>
        Button,

        /// <summary>
        /// Map to an encoder
        /// </summary>
        Encoder,

        /// <summary>
        /// Map to an matrix display
        /// </summary>
        Matrix,
    }
}
