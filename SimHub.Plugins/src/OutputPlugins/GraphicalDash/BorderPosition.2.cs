/*
 * Window border positions numbered upward from 0xF001, so the default value 0 matches no named
 * member.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum BorderPosition
    {
        Left = 0xF001,
        Right = 0xF002,
        Top = 0xF003,
        TopLeft = 0xF004,
        TopRight = 0xF005,
        Bottom = 0xF006,
        BottomLeft = 0xF007,
        BottomRight = 0xF008
    }
}
