namespace ACSharedMemory
{
    /// <summary>
    /// A car position from the graphics page as x, y, z.
    /// </summary>
    public static class CoordinatesExtensions
    {
        public static float[] Coordinates(this ACC.MMFModels.Coordinates c) => new[] { c.X, c.Y, c.Z };
    }
}
