namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public interface IScreenOffsetsSettings
    {
        int LeftRightShift { get; set; }
        ScreenMargin ScreenMargin { get; }
        int TopBottomShift { get; set; }
    }
}
