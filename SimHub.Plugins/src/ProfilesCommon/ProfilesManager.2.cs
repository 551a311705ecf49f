/*
 * Shows a WPF window that lists profiles from an IProfileSettings source, grouped by game, and
 * lets the user load, create, edit, copy, delete, export and import them. RefreshList rebuilds the
 * model's group list from Settings.SortedProfiles, and it is called after each change so the list
 * mirrors Settings. Row buttons find their ProfileGroup through the clicked element's DataContext
 * and call into Settings; loading and double-clicking set CurrentProfile and close the window.
 * File dialogs and drag-drop both go through ImportProfiles, which filters files by extension and
 * passes each deserialized profile to ImportProfile for the game family check and the id conflict
 * choice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using TaltaZa.Extensions;

namespace SimHub.Plugins.ProfilesCommon
{
    public class ProfilesManager<TProfile, TSettings> : ProfilesManager
        where TProfile : class, IProfile, IProfile<TProfile, TSettings>, new()
        where TSettings : class, IProfileSettings<TProfile>
    {

        /// <summary>
        /// Bound model behind the window: it holds the group rows, their grouped view and the
        /// settings. The constructor sets it as DataContext, and RefreshList refills it.
        /// </summary>
        private ProfilesManagerModel<TProfile, TSettings> model = new ProfilesManagerModel<TProfile, TSettings>();
        public IProfileSettings<TProfile> Settings { get; }

        public ProfilesManager(IProfileSettings<TProfile> settings)
        {
            Settings = settings;
            // The list is filled before the model becomes the DataContext, so the first binding
            // already sees populated groups.
            RefreshList();
            DataContext = model;
        }

        public void RefreshList()
        {
            // Each profile gets one row carrying its own game info; the actual grouping by game is
            // left to the view's GroupDescriptions below.
            model.Groups.Clear();

            foreach (TProfile p in Settings.SortedProfiles)
            {
                model.Groups.Add(new ProfileGroup<TProfile, TSettings> { 
                    GroupInfo = new GroupInfo { 
                        Name = p.SupportedGameManager?.Name ?? "Any Game",
                        SupportedGameManager = p.SupportedGameManager,
                        Icon = p.SupportedGameManager.GameIcon()
                    },
                    Profile = p
                });
            }

            var collectionView = CollectionViewSource.GetDefaultView(model.Groups);
            // GetDefaultView returns the same view for the same collection, so the old
            // descriptions are cleared first; otherwise each refresh would add another GameGroup.
            collectionView.GroupDescriptions.Clear();
            collectionView.GroupDescriptions.Add(new GameGroup());

            model.View = collectionView;
            model.View.Refresh();
            model.Settings = Settings;
            // Selection is matched by reference to CurrentProfile, not by id; if no row holds that
            // exact instance, nothing is selected.
            lstProfiles.SelectedItem = model.Groups.FirstOrDefault((i) => ReferenceEquals(i.Profile, Settings.CurrentProfile));
            lstProfiles.UpdateLayout();
            // Scrolling is queued on the dispatcher and layout is forced again inside, so
            // ScrollIntoView runs once the list has built its items.
            lstProfiles.Dispatcher.BeginInvoke(new Action(() => {
                lstProfiles.UpdateLayout();
                if (lstProfiles.SelectedItem != null)
                {
                    lstProfiles.ScrollIntoView(lstProfiles.SelectedItem);
                }
            }));

        }

        protected override void cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override async void makeBuiltIn_Click(object sender, RoutedEventArgs e)
        {
            if (await SimHub.Plugins.Styles.SHMessageBox.Show("Do you want to make this profile a built in profile for this device (Readonly)", "Built in profile", MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                // The profile comes from the row whose button was clicked, not from the list
                // selection.
                Settings.MakeBuiltIn((sender as FrameworkElement).GetDataContext<ProfileGroup<TProfile,TSettings>>().Profile);
            }
        }

        protected override async void newProfile_Click(object sender, RoutedEventArgs e)
        {
            await NewProfile(false);
        }

        /// <summary>
        /// skipProperties is true only on the delete path, which needs a blank profile added
        /// without showing the properties window.
        /// </summary>
        private async System.Threading.Tasks.Task NewProfile(bool skipProperties = false)
        {
            var profile = new TProfile
            {
                Name = "New profile"
            };
            // Settings must be attached before FilterByGameFamily is read and before
            // SetProfileDefaults runs on the new profile.
            profile.Settings = Settings as TSettings;
            if (profile.Settings.FilterByGameFamily) {
                profile.TargetGameFamily = PluginManager.Instance.GameFamily;
            }
            profile.Settings.SetProfileDefaults(profile);
            var properties = new ProfileProperties(profile);
            // The profile is added and made current only when the dialog is skipped or confirmed
            // with OK; otherwise it is discarded.
            if (skipProperties || await properties.ShowPropertiesWindow(this) == System.Windows.Forms.DialogResult.OK)
            {
                Settings.AddProfile(profile, false);
                Settings.CurrentProfile = profile;
                this.RefreshList();
                // The new profile is selected after RefreshList because the refresh rebuilds every
                // row.
                LstProfiles.SelectedValue = profile;
            }
        }

        protected override void item_Click(object sender, MouseButtonEventArgs e)
        {
            // Only a double click loads the profile; single clicks just select.
            if (e.ClickCount == 2)
            {
                Settings.CurrentProfile = ((sender as FrameworkElement).DataContext as ProfileGroup<TProfile, TSettings>).Profile;
                Close();
            }
        }

        protected override void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            Settings.CurrentProfile = (lstProfiles.SelectedItem as ProfileGroup<TProfile, TSettings>).Profile;
            Close();
        }

        protected override async void editProfile_Click(object sender, RoutedEventArgs e)
        {
            var profile = (sender as FrameworkElement).GetDataContext<ProfileGroup<TProfile,TSettings>>().Profile;

            // Edits go to a clone so Cancel leaves the stored profile unchanged. On OK the fields
            // are copied back onto the original instance, so references held by Settings stay
            // valid.
            var tempProfile = profile.Clone();
            // The clone is given the original's Settings so the properties window works against
            // the same settings object.
            tempProfile.Settings = profile.Settings;
            var properties = new ProfileProperties(tempProfile);
            if (await properties.ShowPropertiesWindow(this) == System.Windows.Forms.DialogResult.OK)
            {
                profile.Name = tempProfile.Name;
                profile.GameCode = tempProfile.GameCode;
                profile.Description = tempProfile.Description;
                // CarChoices is cleared and refilled rather than replaced, so the original
                // collection instance is kept.
                profile.CarChoices.Clear();
                profile.CarChoices.AddAll(tempProfile.CarChoices);
                profile.CopyProfilePropertiesFrom(tempProfile);
                RefreshList();
                profile.Settings.RefreshSortedProfiles();
            }
        }

        protected override async void copyProfile_Click(object sender, RoutedEventArgs e)
        {
            // A copy is a clone of the clicked row's profile with " - copy" appended, so "GT3" is
            // offered as "GT3 - copy" before it is added.
            var profile = (sender as FrameworkElement).GetDataContext<ProfileGroup<TProfile, TSettings>>().Profile.Clone();
            profile.Name = profile.Name + " - copy";
            profile.Settings = Settings as TSettings;
            var properties = new ProfileProperties(profile);
            if (await properties.ShowPropertiesWindow(this) == System.Windows.Forms.DialogResult.OK)
            {
                Settings.AddProfile(profile, false);
                Settings.CurrentProfile = profile;
                this.RefreshList();
            }
        }

        protected override async void deleteProfile_Click(object sender, RoutedEventArgs e)
        {
            if (await SimHub.Plugins.Styles.SHMessageBox.Show("Are you sure you want to delete this profile ?", "Confirm delete", MessageBoxButton.OKCancel, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.OK)
            {
                var profile = (sender as FrameworkElement).GetDataContext<ProfileGroup<TProfile,TSettings>>().Profile;
                // In built-in mode a profile is removed only when built-ins can be changed. The
                // flag is read again after removal, and if it is now false the window closes.
                if (Settings.UseBuiltInProfilesEx)
                {
                    if (Settings.CanMakeBuiltIn)
                    {
                        Settings.RemoveBuiltinProfile(profile);
                        RefreshList();
                    }
                    if (!Settings.UseBuiltInProfilesEx)
                    {
                        Close();
                    }
                }
                else
                {
                    // In normal mode the list must not end up empty. Deleting the last profile
                    // first asks for confirmation and adds a blank one through NewProfile(true),
                    // and Cancel leaves everything as it was.
                    if (Settings.AvailableProfiles.Count <= 1)
                    {
                        if (await SimHub.Plugins.Styles.SHMessageBox.Show("At least one profile is required, A new blank profile will be added.\r\n\r\nDo you want to continue ?", "Confirm delete", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) != System.Windows.Forms.DialogResult.OK)
                        {
                            return;
                        }
                        await NewProfile(true);
                    }
                    Settings.RemoveProfile(profile);
                    RefreshList();
                }
            }
        }

        protected override void exportProfile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Export uses the list's selected item, not the row whose button was clicked.
                var profile = LstProfiles.SelectedItem as ProfileGroup<TProfile, TSettings>;

                var userPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SimHub");
                // The Documents\SimHub folder is created if missing so the dialog can open there.
                System.IO.Directory.CreateDirectory(userPath);

                var dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Filter = Settings.FileFilter;
                dlg.InitialDirectory = userPath;
                // The extension comes from the filter's second segment with the star removed. For
                // example, the filter "Profiles|*.ext" gives ".ext", so a profile "Mine" under
                // "Any Game" is saved as "Any Game - Mine.ext".
                dlg.FileName = TaltaZa.FileOP.CleanFileName(profile.GroupInfo.Name + " - " + profile.Profile.Name) + Settings.FileFilter.Split('|')[1].Replace("*", "");
                bool? result = dlg.ShowDialog();
                if (result == true)
                {
                    TaltaZa.JsonExtensions.ToJsonFile(profile.Profile, dlg.FileName, false);
                }

            }
            catch (Exception ex)
            {
                // Any failure in export is shown and logged, and the window stays open.
                MessageBox.Show("An error occured while saving profile.");
                SimHub.Logging.Current.ErrorFormat("Can't save profile : {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Imports the chosen files as regular profiles; the built-in variant below differs only in
        /// passing true.
        /// </summary>
        public override async void importProfile_Click(object sender, RoutedEventArgs e)
        {

            var userPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SimHub");
            System.IO.Directory.CreateDirectory(userPath);

            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = Settings.FileFilter;
            dlg.InitialDirectory = userPath;
            dlg.Multiselect = true;
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                await ImportProfiles(dlg.FileNames, false);
            }                
        }

        public override async void importBuiltInProfile_Click(object sender, RoutedEventArgs e)
        {
            var userPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SimHub");
            System.IO.Directory.CreateDirectory(userPath);

            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = Settings.FileFilter;
            dlg.InitialDirectory = userPath;
            dlg.Multiselect = true;
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                await ImportProfiles(dlg.FileNames, true);
            }

        }

        /// <summary>
        /// Allowed extensions come from the same filter the dialogs use. Files that don't match are
        /// skipped without a message.
        /// </summary>
        private async System.Threading.Tasks.Task ImportProfiles(IEnumerable<string> filenames, bool builtin)
        {
            try
            {
                var extensions = TaltaZa.Shell.PathExtensions.GetExtensions(Settings.FileFilter);

                foreach (var fileName in filenames)
                {
                    if (extensions.Any((i) => TaltaZa.Shell.PathExtensions.MatchPattern(System.IO.Path.GetFileName(fileName), i, TaltaZa.Shell.MatchPatternFlags.Normal)))
                    {
                        // Each file has its own try, so one unreadable file is reported and the
                        // rest still import.
                        try
                        {
                            TProfile importedProfile = TaltaZa.JsonExtensions.FromJsonFile<TProfile>(fileName);
                            // A rejected or cancelled import skips making that profile current.
                            if (!await ImportProfile(importedProfile, builtin))
                            {
                                continue;
                            }

                            // The imported profile becomes current only when exactly one file name
                            // was passed in, even if other checks skipped nothing.
                            if (filenames.Count() == 1)
                            {
                                Settings.CurrentProfile = importedProfile;
                            }
                        }
                        catch (Exception ex)
                        {
                            await SimHub.Plugins.Styles.SHMessageBox.Show("An error occured while importing profile " + fileName + ".");
                            SimHub.Logging.Current.ErrorFormat("Can't importing profile : {0}", ex.ToString());
                        }
                    }
                }
            }
            finally
            {
                // The list is rebuilt in finally, so it reflects whatever was added even if the
                // loop stops early.
                RefreshList();
            }
        }

        /// <summary>
        /// Returns false when the profile is rejected for its game family or the user cancels the
        /// conflict prompt, and true once it has been added.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> ImportProfile(TProfile importedProfile, bool builtin)
        {
            if (Settings.FilterByGameFamily)
            {
                // A profile without a valid family is treated as UNKNOWN before it is compared
                // with the current game's family.
                if (importedProfile.TargetGameFamily == GameReaderCommon.GameFamily.Invalid)
                {
                    importedProfile.TargetGameFamily = GameReaderCommon.GameFamily.UNKNOWN;
                }

                if (importedProfile.TargetGameFamily != Settings.GetCurrentGameTargetFamily())
                {
                    await SimHub.Plugins.Styles.SHMessageBox.Show($"The profile '{importedProfile.Name}' is meant for '{importedProfile.TargetGameFamily}' simulators and is not applicable to '{Settings.GetCurrentGameTargetFamily()}'. Please activate in SimHub a '{importedProfile.TargetGameFamily}' simulator first.", "Profile import",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }

            // A conflict means a profile with the same ProfileId already exists in the same set,
            // built-in or regular.
            TProfile foundProfile = Settings.FindProfile(importedProfile.ProfileId, builtin);
            if (foundProfile != null)
            {
                var result = await SimHub.Plugins.Styles.SHMessageBox.Show("A profile '" + importedProfile.Name + "' has been detected to be a different version of an existing profile '" + foundProfile.Name + "', do you want to overwrite it ? Otherwise a new profile will be created with the imported content.", "Profile import",
                                        MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                switch (result)
                {
                    // Yes replaces the old profile: the entry with that id is removed and the
                    // imported one added. CurrentProfile is then cleared if it carried that id.
                    case System.Windows.Forms.DialogResult.Yes:
                        Settings.RemoveProfile(importedProfile.ProfileId, builtin);
                        Settings.AddProfile(importedProfile, builtin);
                        if (Settings.CurrentProfile?.ProfileId == importedProfile.ProfileId)
                        {
                            ((IProfileSettings<TProfile>)Settings).CurrentProfile = null;
                        }
                        break;
                    // No keeps both: the import gets a fresh Guid, so it no longer collides with
                    // the existing profile.
                    case System.Windows.Forms.DialogResult.No:
                        importedProfile.ProfileId = Guid.NewGuid();
                        Settings.AddProfile(importedProfile, builtin);
                        break;
                    // Cancel, or any other result, adds nothing.
                    default:
                        return false;
                }
            }
            else
            {
                Settings.AddProfile(importedProfile, builtin);
                // A built-in import also switches the settings to built-in profiles mode before
                // the profile is made current.
                if (builtin)
                {
                    Settings.UseBuiltInProfilesEx = true;
                    Settings.CurrentProfile = Settings.FindProfile(importedProfile.ProfileId, true);
                }
                Settings.CurrentProfile = importedProfile;
            }

            return true;
        }

        protected override void File_Drop(object sender, DragEventArgs e)
        {
            // Drops that carry no file list are ignored.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                // Dropped files become built-in profiles only when built-in mode is on and
                // built-ins can be made; otherwise they import as regular profiles.
                ImportProfiles(files, Settings.UseBuiltInProfilesEx && Settings.CanMakeBuiltIn);
            }
        }
    }
}
