/*
 * Supplies a concrete, parameterless ProfilesManagerModel for ShakeItProfile and ShakeItSettings,
 * adding no behavior of its own.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;

namespace SimHub.Plugins.ProfilesCommon
{
    public  class DummyProfilesManagerModel : ProfilesManagerModel<ShakeItProfile, ShakeItSettings>
    {
        public DummyProfilesManagerModel()
        {
        }        
    }
}
