/*
 * Channel layouts an output can use; every value is fixed explicitly, so reordering members leaves
 * their numbers unchanged.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common
{
    public enum ChannelsMode
    {
        Stereo = 0,
        Mono = 1,
        Quad = 2,
        Custom = 3,
        CustomGroup = 4,
        StereoFR = 5,
        FrontLR = 6,
        RearLR = 7
    }
}
