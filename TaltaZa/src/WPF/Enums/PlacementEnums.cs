namespace TaltaZa.WPF.Enums
{
    /// <summary>
    /// Side of the target a tooltip is placed on horizontally.
    /// </summary>
    public enum HorizontalPlacement
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// Side of the target a tooltip is placed on vertically.
    /// </summary>
    public enum VerticalPlacement
    {
        Top,
        Center,
        Bottom
    }
}
