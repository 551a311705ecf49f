namespace XPlaneReader
{
    /// <summary>
    /// State of a requested dataref as the simulator plugin reports it in its table entry:
    /// isInvalid gives NotFound, isPluginReady gives Mapped, anything else is still Pending.
    /// (SimHubReader.cs, left out as the older layout, holds a copy naming NotFound "Invalid".)
    /// </summary>
    public enum DataRefStatus
    {
        Pending,
        Mapped,
        NotFound
    }
}

namespace XPlaneReader.Core
{
    /// <summary>
    /// Type of a dataref's value in SHDataRefValues.data. The byte backing makes type take one
    /// byte inside SHDataRefEntry, as the plugin lays it out. (Same as the copy in the left-out
    /// SimHubReader.cs.)
    /// </summary>
    public enum SHDataRefType : byte
    {
        Float = 0,
        Double = 1,
        Int = 2,
        FloatArray = 3,
        IntArray = 4,
        DoubleArray = 5,
        IntArrayAsByte = 6
    }
}
