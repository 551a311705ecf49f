namespace SimHub.Plugins.ProfilesCommon
{
    /// <summary>
    /// Outcome of a profile creation dialog: the profile to start from (null for a blank one), and
    /// whether the settings' defaults are applied to it.
    /// </summary>
    public class ProfileCreationResult<TProfile>
        where TProfile : class, IProfile
    {
        public TProfile Profile { get; set; }

        public bool ApplyDefaultSettings { get; set; }
    }
}
