using MahApps.Metro.Controls;
using System.Threading.Tasks;
using System.Windows;
using TaltaZa.Extensions;
using Brush = System.Windows.Media.Brush;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
#pragma warning disable CS1572 // XML comment has a param tag, but there is no parameter with that name
#pragma warning disable CS1573 // Parameter has no matching param tag in the XML comment (but other parameters do)
#pragma warning disable 1591 // disable warning not documented missing xml docs
namespace SimHub.Plugins.ProfilesCommon
{
    /// <summary>
    /// Handler for common profile events
    /// </summary>
    public interface IProfileHandler
    {
        /// <summary>
        /// Invoked when the edit button is clicked in the profiles list user control
        /// </summary>
        /// <param name="source">The instance of the ProfileList where the button was clicked.</param>
        /// <param name="e"></param>
        Task EditProfile_Click(ProfileList source, object sender, RoutedEventArgs e);

        /// <summary>
        /// Invoked when the clone button is clicked in the profiles list user control
        /// </summary>
        /// <param name="source">The instance of the ProfileList where the button was clicked.</param>
        /// <param name="e"></param>
        Task CloneProfile_Click(ProfileList source, object sender, RoutedEventArgs e);

        /// <summary>
        /// Invoked when the load button is clicked in the profiles list user control
        /// </summary>
        /// <param name="source">The instance of the ProfileList where the button was clicked.</param>
        /// <param name="e"></param>
        void LoadProfile_Click(ProfileList source, object sender, RoutedEventArgs e);

        /// <summary>
        /// Invoked when the new button is clicked in the profiles list user control
        /// </summary>
        /// <param name="source">The instance of the ProfileList where the button was clicked.</param>
        /// <param name="e"></param>
        Task NewProfile_Click(ProfileList source, object sender, RoutedEventArgs e);
    }


    /// <summary>
    /// Handler for common profile events
    /// </summary>
    /// <typeparam name="TProfile">The type of the profile.</typeparam>
    /// <typeparam name="TSettings">The type of the settings data context for the profile.</typeparam>
    public class ProfileHandler<TProfile, TSettings> : IProfileHandler where TProfile : class, IProfile, IProfile<TProfile, TSettings>, new()
        where TSettings : class, IProfileSettings<TProfile>
    {
        /// <summary>
        /// Invoked when the load button is clicked in the profiles list user control
        /// </summary>
        /// <param name="source">The instance of the ProfileList where the button was clicked.</param>
        /// <param name="e"></param>
        public void LoadProfile_Click(ProfileList source, object sender, RoutedEventArgs e)
        {
            // Opens the profile manager modally over the list that was clicked.
            var window = new ProfilesManager<TProfile, TSettings>(source.DataContext as IProfileSettings<TProfile>);
            window.ShowDialogWindow(source);
        }

        public async Task CloneProfile_Click(ProfileList source, object sender, RoutedEventArgs e)
        {
            var dc = source.DataContext as IProfileSettings<TProfile>;
            // Throws when there is no current profile; the clone starts as the current one plus "
            // - copy".
            var profile = dc.CurrentProfile.Clone();
            profile.Name += " - copy";
            // Settings is not cloned, so it is restored to get DisplayName numbering and
            // settings-based logic in the dialog.
            profile.Settings = dc as TSettings;
            var window = new ProfileProperties(profile);
            var result = await window.ShowPropertiesWindow(source);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Added and selected only when the dialog returns OK; cancelling discards the
                // copy.
                dc.AddProfile(profile, false);
                dc.CurrentProfile = profile;

                (source.DataContext as IProfileSettings<TProfile>)?.RefreshSortedProfiles();
            }
        }

        public async Task EditProfile_Click(ProfileList source, object sender, RoutedEventArgs e)
        {
            var current = (source.DataContext as IProfileSettings<TProfile>).CurrentProfile;
            // Edits go to a clone so cancelling leaves the current profile unchanged.
            var profile = current.Clone();
            profile.Settings = current.Settings;
            var window = new ProfileProperties(profile);
            var result = await window.ShowPropertiesWindow(source);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Values are copied back onto the existing instance, which keeps its ProfileId and
                // its place in the settings list.
                current.Name = profile.Name;
                current.GameCode = profile.GameCode;
                // Cleared then refilled in place so bindings on the same collection see the new
                // cars.
                current.CarChoices.Clear();
                current.CarChoices.AddAll(profile.CarChoices);
                current.Description = profile.Description;
                // Lets the subclass copy its own properties after the common ones.
                current.CopyProfilePropertiesFrom(profile);

                (source.DataContext as IProfileSettings<TProfile>)?.RefreshSortedProfiles();
            }
        }


        public async Task NewProfile_Click(ProfileList source, object sender, RoutedEventArgs e)
        {
            var profile = new TProfile
            {
                Name = "New profile",
                Settings = source.DataContext as TSettings
            };

            // With family filtering on, a new profile targets the game family currently running.
            if (profile.Settings.FilterByGameFamily)
                profile.TargetGameFamily = PluginManager.Instance.GameFamily;

            // Defaults are applied before the dialog opens so the user sees and can change them.
            profile.Settings.SetProfileDefaults(profile);
            var window = new ProfileProperties(profile);

            var result = await window.ShowPropertiesWindow(source);

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Like cloning, the new profile is stored only on OK.
                profile.Settings.AddProfile(profile, false);
                profile.Settings.CurrentProfile = profile;
            }
        }
    }
}
