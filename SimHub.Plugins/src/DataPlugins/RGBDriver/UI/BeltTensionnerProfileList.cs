/*
 * Declares a ProfileList subclass whose parameterless constructor adds nothing to the base type.
 */
using SimHub.Plugins.ProfilesCommon;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
		public class BeltTensionnerProfileList : ProfileList
		{
				public BeltTensionnerProfileList()
				{
				}
		}
}
