// Written for the RGB driver: the LED modules import its members (using static); no file declared it,
// and no caller uses a member of it yet.
namespace SimHub.Plugins.DataPlugins.RGBDriver
{
    /// <summary>Settings shared by the controls that drive RGB LEDs.</summary>
    public static class RGBControlSettings
    {
    }
}
