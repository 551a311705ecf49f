/*
 * Eight border positions with explicit values 61441 to 61448; the default value 0 matches none of
 * them.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum BorderPosition
    {
        Left = 61441,
        Right = 61442,
        Top = 61443,
        TopLeft = 61444,
        TopRight = 61445,
        Bottom = 61446,
        BottomLeft = 61447,
        BottomRight = 61448
    }
}
