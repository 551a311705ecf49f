/*
 * Screen placement offsets: settable left-right and top-bottom shifts plus a read-only
 * ScreenMargin.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public interface IScreenOffsetsSettings
    {
        int LeftRightShift { get; set; }

        ScreenMargin ScreenMargin { get; }

        int TopBottomShift { get; set; }
    }
}
