/*
 * Child window that lists the profiles of a LedsSettings grouped by game and lets the user load,
 * create, copy, delete, edit, import and export them. RefreshList rebuilds the groups from
 * Settings.Profiles and regroups the default view. Handlers change Settings and then either
 * refresh the view or rebuild the list. Create and copy close this window and open
 * ProfileProperties, whose OK callback adds the new profile and makes it current. Only the
 * constructor taking settings sets Settings and fills the list.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.SimpleChildWindow;
using Microsoft.Win32;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using TaltaZa;
using System.ComponentModel;
using System.Windows.Data;
using System.Collections.Generic;
using GameReaderCommon;
using System.IO;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI.Profiles
{
    /// <summary>
    /// Logique d'interaction pour ProfilesManager.xaml
    /// </summary>
    public partial class ProfilesManager : ChildWindow
    {
        public LedsSettings Settings { get; }

        /// <summary>
        /// Bound as DataContext once the list has been filled.
        /// </summary>
        ProfilesManagerModel model = new ProfilesManagerModel();

        public ProfilesManager()
        {
            InitializeComponent();
            this.Scale();
        }

        public ProfilesManager(LedsSettings settings)
        {
            InitializeComponent();
            Settings = settings;
            // The list is filled before DataContext is set, so the first binding already sees the
            // groups.
            RefreshList();

            DataContext = model;
        }

        public void RefreshList()
        {
            model.Groups.Clear();
            foreach (var profile in Settings.Profiles)
            {
                // One ProfileGroup per profile, each with its own GroupInfo built from the
                // profile's game.
                model.Groups.Add(new ProfileGroup
                {
                    GroupInfo = new GroupInfo
                    {
                        Name = profile.SupportedGameManager?.Name ?? "Any Game",
                        SupportedGameManager = profile.SupportedGameManager,
                        Icon = profile.GameIcon
                    },

                    Profile = profile
                });
            }

            // The default view belongs to the collection instance, so it survives rebuilds;
            // grouping is cleared first so repeated refreshes do not stack extra GameGroup levels.
            var collectionView = CollectionViewSource.GetDefaultView(model.Groups);

            collectionView.GroupDescriptions.Clear();
            collectionView.GroupDescriptions.Add(new GameGroup());

            model.View = collectionView;
            model.View.Refresh();

            // Selects the entry holding the current profile by reference, or nothing if none
            // matches.
            lstProfiles.SelectedItem = model.Groups.FirstOrDefault(i => i.Profile == this.Settings.CurrentProfile);
        }

        private void SHButtonSecondary_Click(object sender, RoutedEventArgs e)
        {
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region Profiles click

        private void newProfile_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // The profile is added only in the OK callback, so cancelling the properties window
            // discards it.
            var profile = new Profile() { Name = "New profile" };
            ProfileProperties w = new ProfileProperties(profile, Settings);
            w.OK = () =>
            {
                Settings.AddProfile(profile);
                Settings.CurrentProfile = profile;
            };
            Configuration.ShowChildWindowEx(this, w);
        }

        /// <summary>
        /// Only a double click loads the clicked profile; a single click just selects it.
        /// </summary>
        private void item_Click(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                Settings.CurrentProfile = ((sender as FrameworkElement).DataContext as ProfileGroup).Profile;
                Close();
            }
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            Settings.CurrentProfile = (lstProfiles.SelectedItem as ProfileGroup).Profile;
            Close();
        }

        private void copyProfile_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // The copy's name gets a suffix, e.g. "Rain" becomes "Rain - copy"; it is added only
            // if the user confirms.
            var profile = (lstProfiles.SelectedItem as ProfileGroup).Profile.Clone();
            profile.Name += " - copy";
            ProfileProperties w = new ProfileProperties(profile, Settings);
            w.OK = () =>
            {
                Settings.AddProfile(profile);
                Settings.CurrentProfile = profile;
            };
            Configuration.ShowChildWindowEx(this, w);
        }

        private void deleteProfile_Click(object sender, RoutedEventArgs e)
        {
            // The current profile is taken before removal so it can be compared with the deleted
            // one afterwards.
            var deletedProfile = (lstProfiles.SelectedItem as ProfileGroup).Profile;
            var previousProfile = Settings.CurrentProfile;
            Settings.RemoveProfile(deletedProfile);

            // The list entry is found by ProfileId, and the view is refreshed rather than rebuilt,
            // so the selection state of other items is kept.
            model.Groups.Remove(model.Groups.FirstOrDefault(i => i.Profile.ProfileId == deletedProfile.ProfileId));
            model.View.Refresh();

            // Deleting the active profile leaves no current profile.
            if (previousProfile == deletedProfile)
                Settings.CurrentProfile = null;
        }

        private void exportProfile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = (lstProfiles.SelectedItem as ProfileGroup);
                // The Personal folder is the user's Documents; a SimHub subfolder is created there
                // if missing and used as the starting folder.
                string CommonAppData = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string directory = Path.Combine(CommonAppData, "SimHub");

                Directory.CreateDirectory(directory);

                var saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = ("Leds effects profile (*.ledsprofile)|*.ledsprofile");
                saveFileDialog.InitialDirectory = directory;
                // The suggested name joins group and profile, e.g. "Any Game" and "Default" give
                // "Any Game - Default" after cleaning, plus ".ledsprofile".
                saveFileDialog.FileName = (item.GroupInfo.Name + " - " + item.Profile.Name).CleanFileName() + ".ledsprofile";
                // ShowDialog returns a nullable bool that is true only when the user confirms.
                if ((bool)saveFileDialog.ShowDialog())
                {
                    item.Profile.ToJsonFile(saveFileDialog.FileName);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("An error occured while saving shakeit profile.");
                // Failures are reported to the user and logged with the full exception text.
                Logging.Current.ErrorFormat("Can't save channels profile : {0}", exc.ToString());
            }
        }

        private void importProfile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string CommonAppData = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string directory = Path.Combine(CommonAppData, "SimHub");

                Directory.CreateDirectory(directory);

                var saveFileDialog = new OpenFileDialog();
                saveFileDialog.Filter = ("Leds effects profile (*.ledsprofile)|*.ledsprofile");
                saveFileDialog.InitialDirectory = directory;
                // Several files can be imported at once, each handled in turn below.
                saveFileDialog.Multiselect = true;
                if ((bool)saveFileDialog.ShowDialog())
                {
                    foreach (var fileName in saveFileDialog.FileNames) 
                    {
                        var importedProfile = JsonExtensions.FromJsonFile<Profile>(fileName);

                        // A duplicate is detected by ProfileId, not by name.
                        if (Settings.Profiles.Any(i => i.ProfileId == importedProfile.ProfileId))
                        {
                            var result = MessageBox.Show("The profile " + importedProfile.Name + " already exists, do you want to overwrite it ? Otherwise a new profile will be created.", "Profile import", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                            switch (result)
                            {
                                // Cancel stops at this file; files already handled stay imported
                                // and the finally block still refreshes.
                                case MessageBoxResult.Cancel:
                                    return;
                                case MessageBoxResult.Yes:
                                    // Overwrite removes the existing profile with that id and adds
                                    // the imported one in its place.
                                    Settings.RemoveProfile(importedProfile.ProfileId);
                                    Settings.AddProfile(importedProfile);

                                    if (Settings.CurrentProfile?.ProfileId == importedProfile.ProfileId)
                                        Settings.CurrentProfile = null;

                                    break;
                                case MessageBoxResult.No:
                                    // A new id makes the imported profile a separate entry next to
                                    // the existing one.
                                    importedProfile.ProfileId = Guid.NewGuid();
                                    Settings.AddProfile(importedProfile);
                                    break;
                            }
                        }
                        else
                        {
                            // A new profile becomes current at once; with several files the last
                            // new one ends up current.
                            Settings.AddProfile(importedProfile);
                            Settings.CurrentProfile = importedProfile;
                        }

                        // With one file the imported profile is always made current. For example,
                        // overwriting the active profile first clears it, then this line selects
                        // the imported one.
                        if (saveFileDialog.FileNames.Count() == 1)
                            Settings.CurrentProfile = importedProfile;

                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("An error occured while saving profile.");
                Logging.Current.ErrorFormat("Can't save profile : {0}", exc.ToString());
            }
            finally
            {
                // Runs after success, cancel or error, so the list always reflects what was
                // imported.
                RefreshList();
            }
        }

        private void editProfile_Click(object sender, RoutedEventArgs e)
        {
            var settings = Settings;
            var oldp = (lstProfiles.SelectedItem as ProfileGroup).Profile;
            // The clone is edited, and only name, game code and description are copied to the
            // original in the list on OK.
            var p = (lstProfiles.SelectedItem as ProfileGroup).Profile.JsonClone();

            ProfileProperties w = new ProfileProperties(p, settings);
            w.OK = () =>
            {
                oldp.Name = p.Name;
                oldp.GameCode = p.GameCode;
                oldp.Description = p.Description;
                
                // Refreshing re-sorts and regroups the view so the changes show without rebuilding
                // the list.
                model.View.Refresh();
            };
            Configuration.ShowChildWindowEx(this, w);
        }

        #endregion
    }

    /// <summary>
    /// Groups list items by their GroupInfo property. Since each item has its own GroupInfo,
    /// NamesMatch compares names instead, so two profiles for the same game, or two with no game
    /// ("Any Game"), fall into one group.
    /// </summary>
    public class GameGroup : PropertyGroupDescription
    {
        public GameGroup() : base(nameof(ProfileGroup.GroupInfo))
        {
        }

        public override bool NamesMatch(object thisgroup, object othergroup)
        {
            var itemgroup = thisgroup as GroupInfo;
            var groupa = (othergroup as GroupInfo);
            return itemgroup.Name == groupa.Name;
        }
    }
}
