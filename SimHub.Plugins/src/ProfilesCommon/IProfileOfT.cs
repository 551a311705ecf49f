/*
 * A generic profile that adds cloning, a parent profile, copying properties, and a settings link
 * that JSON skips; TProfile needs a parameterless constructor.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.ProfilesCommon
{
    public interface IProfile<TProfile, Tsettings> where TProfile : class, IProfile, new() where Tsettings : IProfileSettings<TProfile>
    {
        TProfile Clone();

        [JsonIgnore]
        Tsettings Settings { get; set; }

        TProfile ParentProfile { get; }

        void CopyProfilePropertiesFrom(TProfile p);
    }
}
