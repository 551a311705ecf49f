using System.Threading.Tasks;
using System.Windows;

namespace SimHub.Plugins.ProfilesCommon
{
    public interface IProfileHandler
    {
        Task CloneProfile_Click(ProfileList source, object sender, RoutedEventArgs e);
        Task EditProfile_Click(ProfileList source, object sender, RoutedEventArgs e);
        void LoadProfile_Click(ProfileList source, object sender, RoutedEventArgs e);
        Task NewProfile_Click(ProfileList source, object sender, RoutedEventArgs e);
    }
}
