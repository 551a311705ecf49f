using System.Collections.Generic;
using System.Linq;
using Simhub.Plugins.Motion.Settings;

namespace SimHub.Plugins.Web.Controllers
{
    /// <summary>A motion device with the profiles it can run.</summary>
    public class ApiMotionProfileList : ApiMotionDevice
    {
        public ApiMotionProfileList(MotionDevice device) : base(device)
        {
            // The base keeps its own reference. This copy feeds the active profile id and the
            // profile list.
            this.device = device;
        }

        private readonly MotionDevice device;

        public string ActiveProfileId => device.CurrentProfile?.ProfileId.ToString();

        public List<ApiMotionProfile> Profiles => device.AvailableProfiles.Select(i => new ApiMotionProfile(i, device)).ToList();
    }
}
