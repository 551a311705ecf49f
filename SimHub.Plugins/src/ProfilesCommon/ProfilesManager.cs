/*
 * A generic profile manager window that lists the profiles of a settings object, grouped by game,
 * and lets the user create, copy, edit, delete, load, export and import them. Each change goes
 * through Settings and then calls RefreshList, which rebuilds the model's groups and its grouped
 * view from Settings.SortedProfiles. Loading a profile sets Settings.CurrentProfile and closes the
 * window. File dialogs and drag and drop both feed ImportProfiles, which reads each JSON file and
 * passes it to ImportProfile. ImportProfile checks the game family and asks the user how to
 * resolve a ProfileId that already exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TaltaZa;
using TaltaZa.Extensions;
using TaltaZa.Shell;
using SimHub.Plugins.Styles;
using System.IO;
using Microsoft.Win32;
using System.ComponentModel;

namespace SimHub.Plugins.ProfilesCommon
{
    /// <summary>
    /// Generic profiles manager
    /// </summary>
    /// <typeparam name="TProfile">Profile class</typeparam>
    public class ProfilesManager<TProfile,TSettings> : ProfilesManager where TProfile : class, IProfile, IProfile<TProfile, TSettings>, new() where TSettings : class, IProfileSettings<TProfile>
    {
        /// <summary>
        /// View model used as the window's DataContext; RefreshList fills its Groups, View and
        /// Settings.
        /// </summary>
        ProfilesManagerModel<TProfile, TSettings> model = new ProfilesManagerModel<TProfile, TSettings>();
        public IProfileSettings<TProfile> Settings { get; }
        /// <summary>
        /// The list is filled before the model is assigned as DataContext, so the first binding
        /// already sees groups and a selection.
        /// </summary>
        public ProfilesManager(IProfileSettings<TProfile> settings)
        {
            Settings = settings;
            RefreshList();
            DataContext = model;
        }

        /// <summary>
        /// Clears and rebuilds every group from scratch rather than diffing, so any change made
        /// through Settings appears after one call. Each profile gets exactly one ProfileGroup,
        /// added in SortedProfiles order.
        /// </summary>
        public void RefreshList()
        {
            this.model.Groups.Clear();
            foreach (var profile in Settings.SortedProfiles)
            {
                this.model.Groups.Add(new ProfileGroup<TProfile, TSettings>
                {
                    GroupInfo = new GroupInfo() { Name = profile.SupportedGameManager?.Name ?? "Any Game", SupportedGameManager = profile.SupportedGameManager, Icon = profile.SupportedGameManager.GameIcon() },
                    Profile = profile
                });
            }

            // The default view is shared for this collection, so its GroupDescriptions are cleared
            // first; otherwise each refresh would add another GameGroup level.
            var view = CollectionViewSource.GetDefaultView(this.model.Groups);
            view.GroupDescriptions.Clear();
            view.GroupDescriptions.Add(new GameGroup());
            this.model.View = view;
            this.model.View.Refresh();
            this.model.Settings = Settings;
            // Selection matches the current profile by reference; if none matches, the selection
            // becomes null and no scroll happens below.
            lstProfiles.SelectedItem = model.Groups.FirstOrDefault(i => i.Profile == Settings.CurrentProfile);

            lstProfiles.UpdateLayout();
            // Scrolling is queued on the dispatcher so it runs after pending layout work, when the
            // selected item's container can be brought into view.
            lstProfiles.Dispatcher.BeginInvoke(new Action(() =>
            {
                lstProfiles.UpdateLayout();
                if (lstProfiles.SelectedItem != null) lstProfiles.ScrollIntoView(lstProfiles.SelectedItem);
            }));
        }

        protected override void cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The target profile comes from the clicked element's data context, not from the list
        /// selection.
        /// </summary>
        protected override async void makeBuiltIn_Click(object sender, RoutedEventArgs e)
        {
            if (await SHMessageBox.Show("Do you want to make this profile a built in profile for this device (Readonly)", "Built in profile", MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                Settings.MakeBuiltIn((sender as FrameworkElement).GetDataContext<ProfileGroup<TProfile, TSettings>>().Profile);

            }
        }
        protected override async void newProfile_Click(object sender, RoutedEventArgs e)
        {
            await NewProfile();
        }

        /// <summary>
        /// With skipProperties set, both the template chooser and the properties dialog are
        /// bypassed and the profile is added at once; the delete path uses this to insert a blank
        /// replacement. A null result from the template creator cancels creation entirely.
        /// </summary>
        private async Task NewProfile(bool skipProperties = false)
        {
            TProfile profile = null;
            bool applySettings = true;

            if (!skipProperties && Settings is IProfileCreationProvider<TProfile> creator && creator.HasProfileTemplates)
            {
                var result = await creator.CreateProfile(this);
                if (result is null) return;

                profile = result.Profile;
                applySettings = result.ApplyDefaultSettings;
            }

            // Reached when there is no creation provider, it has no templates, or skipProperties
            // is set.
            profile ??= new TProfile() { Name = "New profile" };

            // Links the new profile to this manager's settings so the defaults and family checks
            // below use it.
            profile.Settings = Settings as TSettings;

            // When profiles are filtered by game family, a new profile targets the family
            // currently active in the plugin manager.
            if (profile.Settings.FilterByGameFamily)
            {
                profile.TargetGameFamily = PluginManager.Instance.GameFamily;
            }

            // A template can opt out of defaults so its own content is not overwritten.
            if (applySettings)
            {
                profile.Settings.SetProfileDefaults(profile);
            }

            var dlg = new ProfileProperties(profile);
            // The profile is only added and made current when the dialog returns OK; on cancel it
            // is discarded.
            if (skipProperties || await dlg.ShowPropertiesWindow(this) == System.Windows.Forms.DialogResult.OK)
            {
                Settings.AddProfile(profile);
                Settings.CurrentProfile = profile;
                RefreshList();
                LstProfiles.SelectedValue = profile;
            }
        }

        /// <summary>
        /// Only a double click loads a profile; single clicks are left to the list's own selection.
        /// </summary>
        protected override void item_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                Settings.CurrentProfile = ((sender as FrameworkElement).DataContext as ProfileGroup<TProfile, TSettings>).Profile;
                Close();
            }
        }

        /// <summary>
        /// Loads the list's selected item.
        /// </summary>
        protected override void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            Settings.CurrentProfile = (lstProfiles.SelectedItem as ProfileGroup<TProfile, TSettings>).Profile;
            Close();
        }

        /// <summary>
        /// Works on a clone so that cancelling leaves the source untouched; for example "Default"
        /// becomes "Default - copy" and is only stored if the dialog returns OK.
        /// </summary>
        protected override async void copyProfile_Click(object sender, RoutedEventArgs e)
        {
            var selectedProfile = (sender as FrameworkElement).GetDataContext<ProfileGroup<TProfile, TSettings>>().Profile;
            var profile = selectedProfile.Clone();
            profile.Name = profile.Name + " - copy";
            profile.Settings = Settings as TSettings;

            var dlg = new ProfileProperties(profile);
            if (await dlg.ShowPropertiesWindow(this) == System.Windows.Forms.DialogResult.OK)
            {
                Settings.AddProfile(profile);
                Settings.CurrentProfile = profile;
                RefreshList();
            }
        }

        /// <summary>
        /// Deletion behaves differently in built-in mode and in normal mode; the target is the
        /// clicked row's profile.
        /// </summary>
        protected override async void deleteProfile_Click(object sender, RoutedEventArgs e)
        {
            if (await SHMessageBox.Show("Are you sure you want to delete this profile ?", "Confirm delete", MessageBoxButton.OKCancel, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.OK)
            {
                var profile = (sender as FrameworkElement).GetDataContext<ProfileGroup<TProfile, TSettings>>().Profile;
                // In built-in mode the profile is removed only when built-ins can be changed. If
                // removing it turns built-in mode off, the window closes.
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
                    // Normal mode keeps at least one profile: when this is the last one, a blank
                    // profile is added first and becomes current, then the old one is removed.
                    // Declining the prompt aborts the delete.
                    if (Settings.AvailableProfiles.Count <= 1)
                    {
                        if(await SHMessageBox.Show("At least one profile is required, A new blank profile will be added.\r\n\r\nDo you want to continue ?", "Confirm delete", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) != System.Windows.Forms.DialogResult.OK)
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

        /// <summary>
        /// Exports the list's selected item, not the clicked row. Failures are reported and logged
        /// instead of thrown.
        /// </summary>
        protected override void exportProfile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var si = this.LstProfiles.SelectedItem as ProfileGroup<TProfile, TSettings>;

                var exportDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SimHub");
                Directory.CreateDirectory(exportDir);

                var dlg = new SaveFileDialog();
                dlg.Filter = this.Settings.FileFilter;
                dlg.InitialDirectory = exportDir;
                // The extension is taken from the second segment of the file filter with the
                // wildcard stripped, e.g. "Profile files|*.json" gives ".json"; the group and
                // profile names are joined as "Group - Name" and cleaned for use as a file name.
                dlg.FileName = (si.GroupInfo.Name + " - " + si.Profile.Name).CleanFileName() + this.Settings.FileFilter.Split('|')[1].Replace("*", "");
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    si.Profile.ToJsonFile(dlg.FileName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occured while saving profile.");
                Logging.Current.ErrorFormat("Can't save profile : {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Opens the Documents\SimHub folder, creating it if needed, and imports the chosen files
        /// as normal profiles.
        /// </summary>
        public override async void importProfile_Click(object sender, RoutedEventArgs e)
        {
            var importDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SimHub");
            Directory.CreateDirectory(importDir);

            var dlg = new OpenFileDialog();
            dlg.Filter = Settings.FileFilter;
            dlg.InitialDirectory = importDir;
            dlg.Multiselect = true;

            if (dlg.ShowDialog().GetValueOrDefault())
            {
                await ImportProfiles(dlg.FileNames, false);
            }
        }

        /// <summary>
        /// Same flow as the normal import, but the files are imported as built-in profiles.
        /// </summary>
        public override async void importBuiltInProfile_Click(object sender, RoutedEventArgs e)
        {
            var importDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SimHub");
            Directory.CreateDirectory(importDir);

            var dlg = new OpenFileDialog();
            dlg.Filter = Settings.FileFilter;
            dlg.InitialDirectory = importDir;
            dlg.Multiselect = true;

            if (dlg.ShowDialog().GetValueOrDefault())
            {
                await ImportProfiles(dlg.FileNames, true);
            }
        }

        /// <summary>
        /// Files whose names do not match the filter's extensions are skipped silently. Each file
        /// has its own try/catch, so one bad file does not stop the rest, and the finally block
        /// refreshes the list even when an error escapes.
        /// </summary>
        private async Task ImportProfiles(IEnumerable<string> filenames, bool builtin)
        {
            try
            {
                var patterns = Settings.FileFilter.GetExtensions();

                foreach (string fileName in filenames)
                {
                    if (patterns.Any(i => Path.GetFileName(fileName).MatchPattern(i, MatchPatternFlags.PMF_EXTENSION_ONLY)))
                    {
                        try
                        {
                            var importedProfile = fileName.FromJsonFile<TProfile>();
                            
                            // A false result means the user declined or the family did not match;
                            // the file is skipped without an error.
                            var canImport = await ImportProfile(importedProfile, builtin);
                            if (!canImport)
                            {
                                continue;
                            }

                            // Only a single-file import makes the imported profile current. The
                            // count covers every name passed in, including ones skipped by the
                            // extension check.
                            if (filenames.Count() == 1)
                                Settings.CurrentProfile = importedProfile;
                        }
                        catch (Exception ex)
                        {
                            await SHMessageBox.Show("An error occured while importing profile "+fileName+".");
                            Logging.Current.ErrorFormat("Can't importing profile : {0}", ex.ToString());
                        }
                    }
                }
            }
            finally
            {
                RefreshList();
            }
        }

        /// <summary>
        /// Returns false when the profile does not apply to the current game family or when the
        /// user cancels the conflict prompt, and true once the profile has been added.
        /// </summary>
        public async Task<bool> ImportProfile(TProfile importedProfile, bool builtin)
        {
            if (Settings.FilterByGameFamily)
            {
                // Profiles without a family are treated as Racing before comparison.
                if (importedProfile.TargetGameFamily == GameReaderCommon.GameFamily.Unknown)
                {
                    importedProfile.TargetGameFamily = GameReaderCommon.GameFamily.Racing;
                }

                if (importedProfile.TargetGameFamily != Settings.GetCurrentGameTargetFamily())
                {
                    await SHMessageBox.Show($"The profile '{importedProfile.Name}' is meant for '{importedProfile.TargetGameFamily}' simulators and is not applicable to '{Settings.GetCurrentGameTargetFamily()}'. Please activate in SimHub a '{importedProfile.TargetGameFamily}' simulator first.", "Profile import", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
            }

            // An existing profile with the same ProfileId, looked up in the built-in or normal
            // store, counts as another version of the imported one.
            var existing = Settings.FindProfile(importedProfile.ProfileId, builtin);
            if (existing != null)
            {
                var res = await SHMessageBox.Show("A profile '" + importedProfile.Name + "' has been detected to be a different version of an existing profile '" + existing.Name + "', do you want to overwrite it ? Otherwise a new profile will be created with the imported content.", "Profile import", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                switch (res)
                {
                    // Yes replaces the stored profile. If the current profile had that id, it is
                    // cleared because it refers to the removed instance.
                    case System.Windows.Forms.DialogResult.Yes:
                        Settings.RemoveProfile(importedProfile.ProfileId, builtin);
                        Settings.AddProfile(importedProfile, builtin);
                        if (Settings.CurrentProfile?.ProfileId == importedProfile.ProfileId)
                        {
                            Settings.CurrentProfile = null;
                        }
                        break;
                    // No keeps both: the import gets a fresh Guid so it no longer collides.
                    case System.Windows.Forms.DialogResult.No:
                        importedProfile.ProfileId = Guid.NewGuid();
                        Settings.AddProfile(importedProfile, builtin);
                        break;
                    default:
                        return false;
                }
            }
            else
            {
                Settings.AddProfile(importedProfile, builtin);

                // Importing a new built-in profile also switches the settings into built-in mode.
                if (builtin)
                {
                    Settings.UseBuiltInProfilesEx = true;
                    Settings.CurrentProfile = Settings.FindProfile(importedProfile.ProfileId, true);
                }

                Settings.CurrentProfile = importedProfile;
            }

            return true;
        }


        /// <summary>
        /// Edits a clone that shares the original's settings, so cancelling changes nothing. On OK,
        /// the name, game code, description, car choices and other profile properties are copied
        /// back onto the original. The sorted profile list is refreshed whether or not the dialog
        /// was accepted.
        /// </summary>
        protected override async void editProfile_Click(object sender, RoutedEventArgs e)
        {
            var selectedProfile = (sender as FrameworkElement).GetDataContext<ProfileGroup<TProfile, TSettings>>().Profile;
            var profile = (selectedProfile).Clone();
            (profile).Settings = ((IProfile<TProfile, TSettings>)selectedProfile).Settings;
            var dlg = new ProfileProperties(profile);
            if (await dlg.ShowPropertiesWindow(this) == System.Windows.Forms.DialogResult.OK)
            {
                (selectedProfile).Name = ((IProfile)profile).Name;
                (selectedProfile).GameCode = ((IProfile)profile).GameCode;
                (selectedProfile).Description = ((IProfile)profile).Description;

                // Copy profile properties
                (selectedProfile).CarChoices.Clear();
                (selectedProfile).CarChoices.AddAll(((IProfile)profile).CarChoices);

                (selectedProfile).CopyProfilePropertiesFrom(profile);

                // Refreshes so renamed or regrouped profiles show in their new place.
                RefreshList();
            }

            (selectedProfile).Settings.RefreshSortedProfiles();
        }

        /// <summary>
        /// Dropped files go through the same import path. They are treated as built-in only when
        /// built-in mode is on and built-ins can be made.
        /// </summary>
        protected override void File_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);

                ImportProfiles(files, Settings.UseBuiltInProfilesEx && Settings.CanMakeBuiltIn);
            }
        }
    }
}
