namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings
{
    /// <summary>The tool the animation editor draws with (Animation.DrawMode); Pen is the default.</summary>
    public enum DrawMode
    {
        Pen,
        OneByOne,
        FloodFill,
        Eraser,
        ColorPicker
    }
}
