namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings
{
    /// <summary>
    /// Rotation of a LED matrix, in quarter turns: the driver adds it to the matrix's own initial
    /// rotation, modulo 4.
    /// </summary>
    public enum Rotation
    {
        Normal = 0,
        Landscape = 1,
        UpsideDown = 2,
        ReverseLandscape = 3
    }
}
