/*
 * Click handlers for profile list buttons, each given the source ProfileList and WPF event args;
 * clone, edit and new return a Task, while load is synchronous.
 */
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
