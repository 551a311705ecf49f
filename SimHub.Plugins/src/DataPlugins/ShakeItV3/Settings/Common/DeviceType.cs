/*
 * Kinds of output device the settings can target, with Audio as zero; each value is set
 * explicitly, so numbers stay stable when members move.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common
{
    public enum DeviceType
    {
        Audio = 0,
        Arduino = 1,
        ForceFeel = 2,
        GameTrix = 3,
        GameTrixJetPad = 4,
        Jalnerio = 5,
        HSR = 6,
        simagicP1000 = 7,
        simagicTBRS = 8,
        SyvatiaCPPLite = 9,
        ThreeDRap = 10,
        VNM = 11
    }
}
