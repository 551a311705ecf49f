namespace XPlaneReader
{
    /// <summary>
    /// Value stays null unless the entry is Mapped with a known type that fits.
    /// </summary>
    public class DataRefResult
    {
        public object Value { get; set; }  // works for single or array
        public DataRefStatus Status { get; set; }
    }

}
