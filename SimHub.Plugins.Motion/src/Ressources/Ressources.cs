// The motion part's resource accessors (its .resx files are not in the repo): they read the named
// entries of the assembly's SimHub.Plugins.Motion.Ressources.Icons / .Help resources.
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace SimHub.Plugins.Motion.Ressources
{
    internal static class Icons
    {
        internal static ResourceManager ResourceManager { get; } = new ResourceManager("SimHub.Plugins.Motion.Ressources.Icons", typeof(Icons).Assembly);

        internal static Bitmap CarSeat => (Bitmap)ResourceManager.GetObject("CarSeat", CultureInfo.CurrentUICulture);
    }

    internal static class Help
    {
        internal static ResourceManager ResourceManager { get; } = new ResourceManager("SimHub.Plugins.Motion.Ressources.Help", typeof(Help).Assembly);

        internal static byte[] RaceSeat => (byte[])ResourceManager.GetObject("RaceSeat", CultureInfo.CurrentUICulture);

        internal static byte[] Profile40x80 => (byte[])ResourceManager.GetObject("Profile40x80", CultureInfo.CurrentUICulture);

        internal static byte[] MotorBody => (byte[])ResourceManager.GetObject("MotorBody", CultureInfo.CurrentUICulture);
    }
}
