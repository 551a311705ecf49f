using System.Collections.Generic;
using System.Linq;
using Simhub.Plugins.Motion.Settings;

namespace SimHub.Plugins.Web.Controllers
{
    /// <summary>A profile with its levels, presets and the effects it runs.</summary>
    public class ApiMotionProfileDetails : ApiMotionProfileLevelDetails
    {
        public ApiMotionProfileDetails(MotionEffectsProfile profile) : base(profile)
        {
        }

        public string Name => profile.Name;
        public string DisplayName => profile.DisplayName;
        public string ActivePresetCode => profile.ActivePreset?.Code;
        /// <summary>
        /// Only visible presets are listed, and each one by its code alone.
        /// </summary>
        public List<string> Presets => profile.VisiblePresets.Select(i => i.Code).ToList();
        /// <summary>
        /// Effects not available on the current platform are left out of the answer.
        /// </summary>
        public List<ApiProfileEffect> Effects => profile.Effects.Where(i => i.IsAvailableOnCurrentPlatform).Select(i => new ApiProfileEffect(i)).ToList();
    }
}
