/*
 * Output that sends two fan speed values and a no-idling flag over USB, with its own Dispose
 * member.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public interface IFanUSBOutput
    {
        void Dispose();

        void SendToFan(double fanbspeed, double fanbspeed2, bool noIdling);
    }
}
