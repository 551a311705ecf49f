/*
 * Generic profile contract tying a profile type to its settings type: clone, copy properties from
 * another profile, read a parent, with Settings kept out of JSON.
 */
using System.Windows.Controls;
using Newtonsoft.Json;
using GameReaderCommon;


namespace SimHub.Plugins.ProfilesCommon
{
    public interface IProfile<TProfile, Tsettings>
        where TProfile : class, IProfile, new()
        where Tsettings : IProfileSettings<TProfile>
    {
        TProfile Clone();

        [JsonIgnore]
        Tsettings Settings { get; set; }

        TProfile ParentProfile { get; }

        void CopyProfilePropertiesFrom(TProfile p);
    }
}
