namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver
{
    /// <summary>
    /// The matrix layouts an RGB matrix device can have (DeviceKindMetadata gives each its folder, rows and columns);
    /// Any matches every layout.
    /// </summary>
    public enum DeviceKind
    {
        Any,
        Matrix8x8,
        Matrix4x4,
        Matrix5x4,
        Matrix5x7,
        PSP
    }
}
