namespace ACSharedMemory
{
    /// <summary>
    /// Where a sector starts on the track (0..1 of a lap), learned as a running mean of Samples
    /// observations (see ACCSectorGuess).
    /// </summary>
    public class SectorData
    {
        public int Index { get; set; }

        public double Position { get; set; }

        public int Samples { get; set; }
    }
}
