namespace SimHub.Plugins.Motion.Contracts;

public static class ISoftLimitSettingsExtensions
{
    /// <summary>
    /// Copies the soft bounds flag and range from the source (a child effect takes its parent's).
    /// </summary>
    public static void CopySoftLimitSettings(this ISoftLimitSettings target, ISoftLimitSettings source)
    {
        target.SoftBounds = source.SoftBounds;
        target.SoftBoundRange = source.SoftBoundRange;
    }
}
