using System;
using System.Collections.Generic;
using System.Linq;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Web.Controllers
{
    /// <summary>The levels of a profile: its gains per category and its global smoothing.</summary>
    public class ApiMotionProfileLevelDetails
    {
        public ApiMotionProfileLevelDetails(MotionEffectsProfile profile)
        {
            this.profile = profile;
        }

        protected readonly MotionEffectsProfile profile;

        public string ProfileId => profile?.ProfileId.ToString();

        public double? GlobalSmoothing => profile?.ProfileSettings.GlobalSmoothing;

        /// <summary>
        /// Holds one entry per MotionCategory value, keyed by its name, with the Primary target's
        /// gain. It is null when there is no profile.
        /// </summary>
        public Dictionary<string, double> Gains => profile == null ? null : Enum.GetValues(typeof(MotionCategory)).Cast<MotionCategory>()
            .ToDictionary(i => i.ToString(), i => profile.ProfileSettings.GetGain(i, MotionTarget.Primary).Gain);

        /// <summary>
        /// Keyed by collection id text. ToDictionary throws if two collections share an id.
        /// </summary>
        public Dictionary<string, double> CollectionGains => profile?.GroupsCollectionsAll.ToDictionary(i => i.CollectionId.ToString(), i => i.Gain.Gain);
    }
}
