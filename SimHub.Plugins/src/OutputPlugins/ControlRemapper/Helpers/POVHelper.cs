/*
 * Converts a DirectInput POV hat reading into POVDirection flags and tests those flags. The angle
 * is in hundredths of a degree, with -1 meaning centered; only the eight 45-degree positions map
 * to directions, and diagonals combine two flags.
 */
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers
{
    internal static class POVHelper
    {
        public static POVDirection TOPovDirection(this int povangle)
        {
            if (povangle != -1)
            {
                // Integer division drops the hundredths: 9000 and 9050 both give 90 and so Right,
                // 4500 gives Up|Right, while 1000 gives 10, which matches no case and falls
                // through to None.
                switch (povangle / 100)
                {
                    case 0:
                        return POVDirection.Up;

                    case 45:
                        return POVDirection.Up | POVDirection.Right;

                    case 90:
                        return POVDirection.Right;

                    case 135:
                        return POVDirection.Right | POVDirection.Down;

                    case 180:
                        return POVDirection.Down;

                    case 225:
                        return POVDirection.Left | POVDirection.Down;

                    case 270:
                        return POVDirection.Left;

                    case 315:
                        return POVDirection.Left | POVDirection.Up;
                }
            }
            return POVDirection.None;
        }

        /// <summary>
        /// True when every direction of flag is in value (None is never set).
        /// </summary>
        public static bool IsSet(this POVDirection value, POVDirection flag)
        {
            // E.g. value Up|Right with flag Up gives true, but with flag Up|Left gives false
            // because Left is not in value.
            return flag != POVDirection.None && (value & flag) == flag;
        }
    }
}
