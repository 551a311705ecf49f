/*
 * Empty subclass of ProfileList that adds no members or behavior of its own.
 */
using SimHub.Plugins.ProfilesCommon;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI
{
    public class ShakeITProfileList :ProfileList
    {
        public ShakeITProfileList()
        {
        }
    }
}
