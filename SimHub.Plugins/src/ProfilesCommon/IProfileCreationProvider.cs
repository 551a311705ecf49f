/*
 * Creates a profile asynchronously, with a framework element as owner, and reports whether profile
 * templates exist.
 */
using System.Threading.Tasks;
using System.Windows;

namespace SimHub.Plugins.ProfilesCommon
{
    public interface IProfileCreationProvider<TProfile>
        where TProfile : class, IProfile
    {
        bool HasProfileTemplates { get; }

        Task<ProfileCreationResult<TProfile>> CreateProfile(FrameworkElement owner);
    }
}
