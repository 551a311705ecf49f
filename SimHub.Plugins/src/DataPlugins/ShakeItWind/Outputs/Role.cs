/*
 * Position a wind output serves, left, center or right, with Unused as the zero default.
 */
using GameReaderCommon;


namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public enum Role
    {
        Unused = 0,
        Center = 1,
        Left = 2,
        Right = 3
    }
}
