using System;
using SimHub.Plugins.Motion.Contracts;

namespace Simhub.Plugins.Motion.Settings
{
    public partial class ProfileSettings
    {
        /// <summary>
        /// Gives every motion category a gain for both targets (100 where none was saved) and binds
        /// each gain to these settings, so a change of a gain is raised here.
        /// </summary>
        private void InitGains()
        {
            foreach (MotionCategory category in Enum.GetValues(typeof(MotionCategory)))
            {
                if (!CategoryGains.ContainsKey(category)) CategoryGains[category] = new CategoryGain();
                if (!SecondaryCategoryGains.ContainsKey(category)) SecondaryCategoryGains[category] = new CategoryGain();
                CategoryGains[category].ProfileSettings = this;
                SecondaryCategoryGains[category].ProfileSettings = this;
            }
        }
    }
}
