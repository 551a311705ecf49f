/*
 * Each value equals the number in its name, so casting to int gives 0, 90, 180 or 270.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    public enum MatrixRotation
    {
        None = 0,
        Rotation90 = 90,
        Rotation180 = 180,
        Rotation270 = 270
    }
}
