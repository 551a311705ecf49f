/*
 * Carries the pixel size and firmware version read from a connected screen.
 */
namespace SimHub.BitmapDisplay.Syvatia
{
    public class SyvatiaInstanceInfo
    {
        public SyvatiaVersionInfo Model { get; set; }
    }
}
