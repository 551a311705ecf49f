/*
 * Defines two feature values; Base is zero, so it is the default.
 */
namespace SimHub.Licensing
{
    public enum AvailableFeature
    {
        Base = 0,
        Motion = 1
    }
}
