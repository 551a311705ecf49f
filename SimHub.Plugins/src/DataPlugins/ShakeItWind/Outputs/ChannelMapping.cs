/*
 * Holds the role assigned to one wind output channel, together with the fixed set of roles a view
 * can offer.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public class ChannelMapping
    {
        public Role Role { get; set; }

        /// <summary>
        /// Lists Unused, Center, Left and Right in that order. It is excluded from JSON because it
        /// never changes.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<Role> AvailableRoles
        {
            get
            {
                yield return Role.Unused;
                yield return Role.Center;
                yield return Role.Left;
                yield return Role.Right;
            }
        }
    }
}
