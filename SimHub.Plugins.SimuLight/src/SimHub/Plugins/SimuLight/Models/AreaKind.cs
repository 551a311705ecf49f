namespace SimHub.Plugins.SimuLight.Models
{
    /// <summary>
    /// Kind of screen area (predetermined for easier screen spreading)
    /// </summary>
    public enum AreaKind
    {
        /// <summary>
        /// Values are implicit from 0; reordering changes stored or compared numbers.
        /// </summary>
        Right,
        Top,
        Left,
        BottomLeft,
        BottomRight,
        Bottom,
    }

    /// <summary>
    /// Values are implicit from 0; reordering changes their numbers.
    /// </summary>
    public enum CaptureMode
    {
        Primary,
        Specific,
        Multiple
    }
}
