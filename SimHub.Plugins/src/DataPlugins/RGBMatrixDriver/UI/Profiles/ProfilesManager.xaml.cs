/*
 * Child window that lists the profiles held by a MatrixSettings object, grouped by game, and lets
 * the user load, create, copy, edit, delete, import and export them. RefreshList rebuilds the
 * model's Groups from Settings.Profiles and groups the default collection view through GameGroup,
 * which merges groups whose names match. Loading closes the window after changing
 * Settings.CurrentProfile. Creating and copying close it and open a ProfileProperties editor,
 * whose OK callback adds the profile. Import and export use .ledsprofile JSON files in a SimHub
 * folder under the user's documents.
 */
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.Profiles
{
    /// <summary>
    /// Logique d'interaction pour ProfilesManager.xaml
    /// </summary>
    public partial class ProfilesManager : MahApps.Metro.SimpleChildWindow.ChildWindow
    {
        /// <summary>
        /// Set only by the settings constructor; every handler reads and writes profiles through
        /// it.
        /// </summary>
        public MatrixSettings Settings { get; }

        /// <summary>
        /// View model assigned as DataContext by the settings constructor; RefreshList refills its
        /// Groups and View.
        /// </summary>
        ProfilesManagerModel model = new ProfilesManagerModel();
        /// <summary>
        /// Loads the layout and applies the child window scaling; Settings stays unset and no
        /// DataContext is assigned here.
        /// </summary>
        public ProfilesManager()
        {
            InitializeComponent();

            MahApps.Metro.SimpleChildWindow.ChildWindowExtensions.Scale(this);

        }

        public ProfilesManager(MatrixSettings settings)
        {
            InitializeComponent();

            this.Settings = settings;

            RefreshList();

            DataContext = model;
        }

        /// <summary>
        /// Rebuilds the grouped list from scratch and reselects the current profile; runs at
        /// construction and after every import.
        /// </summary>
        public void RefreshList()
        {
            model.Groups.Clear();

            foreach (var i in Settings.Profiles)
            {
                // Profiles without a game manager are labelled "Any Game"; each profile gets its
                // own GroupInfo instance, so grouping relies on GameGroup matching names rather
                // than references.
                model.Groups.Add(new ProfileGroup() { GroupInfo = new GroupInfo() { Name = i.SupportedGameManager?.Name ?? "Any Game", SupportedGameManager = i.SupportedGameManager, Icon = i.GameIcon }, Profile = i });
            }
            var view = CollectionViewSource.GetDefaultView(model.Groups);

            // The default view of the same Groups collection is reused, so the descriptions are
            // cleared first; otherwise each refresh would add another GameGroup.
            view.GroupDescriptions.Clear();
            view.GroupDescriptions.Add(new GameGroup { });

            model.View = view;

            model.View.Refresh();

            // Selects the row whose Profile is the current profile by reference; with no match,
            // FirstOrDefault yields null and nothing is selected.
            lstProfiles.SelectedItem = model.Groups.FirstOrDefault(i => i.Profile == Settings.CurrentProfile);
        }

        private void SHButtonSecondary_Click(object sender, RoutedEventArgs e)
        {
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            Close(null);
        }

        /// <summary>
        /// This window closes before the editor opens; the blank profile is added and made current
        /// only in the editor's OK callback.
        /// </summary>
        private void newProfile_Click(object sender, RoutedEventArgs e)
        {
            Close(null);

            var profile = new Settings.RGBMatrixProfile()
            {
                Name = "New profile",
            };

            var editor = new ProfileProperties(profile, Settings)
            {
#pragma warning disable CS8622 // La nullabilité des types de référence du type de paramètre ne correspond pas au type de délégué cible (possible en raison des attributs de nullabilité du type).
                OK = () =>
#pragma warning restore CS8622 // La nullabilité des types de référence du type de paramètre ne correspond pas au type de délégué cible (possible en raison des attributs de nullabilité du type).
                {
                    Settings.AddProfile(profile);
                    Settings.CurrentProfile = profile;
                }
            };

            Configuration.ShowChildWindowEx(this, editor);
        }

        private void item_Click(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click loads a profile; the clicked element's DataContext is the row's
            // ProfileGroup.
            if (e.ClickCount == 2)
            {
                Settings.CurrentProfile = ((sender as FrameworkElement)!.DataContext as ProfileGroup)!.Profile;
                Close(null);
            }
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            Settings.CurrentProfile = (lstProfiles.SelectedItem as ProfileGroup)!.Profile;
            Close(null);
        }

        private void copyProfile_Click(object sender, RoutedEventArgs e)
        {
            Close(null);

            // The selected profile is cloned and renamed, so "Race" becomes "Race - copy"; like a
            // new profile, it is added and made current only when the editor's OK runs.
            var profile = (lstProfiles.SelectedItem as ProfileGroup)!.Profile!.Clone();
            profile.Name = profile.Name + " - copy";

            var editor = new ProfileProperties(profile, Settings)
            {
#pragma warning disable CS8622 // La nullabilité des types de référence du type de paramètre ne correspond pas au type de délégué cible (possible en raison des attributs de nullabilité du type).
                OK = () =>
#pragma warning restore CS8622 // La nullabilité des types de référence du type de paramètre ne correspond pas au type de délégué cible (possible en raison des attributs de nullabilité du type).
                {
                    Settings.AddProfile(profile);
                    Settings.CurrentProfile = profile;
                }
            };

            Configuration.ShowChildWindowEx(this, editor);
        }


        private void deleteProfile_Click(object sender, RoutedEventArgs e)
        {
            // The current profile is read before RemoveProfile runs and compared with the removed
            // one afterwards by reference.
            var removedProfile = (lstProfiles.SelectedItem as ProfileGroup)!.Profile;
            var current = Settings.CurrentProfile;

            Settings.RemoveProfile(removedProfile);

            // The row is found by ProfileId rather than by reference and removed, and the view is
            // refreshed, so the window stays open showing the shortened list.
            model.Groups.Remove(model.Groups.FirstOrDefault(i => i.Profile.ProfileId == removedProfile!.ProfileId));

            model.View.Refresh();

            // Deleting the loaded profile leaves no profile current.
            if (current == removedProfile)
            {
                Settings.CurrentProfile = null;
            }
        }

        private void exportProfile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var pg = lstProfiles.SelectedItem as ProfileGroup;

#pragma warning disable CS8604 // La valeur de l'argument de référence Null possible pour le paramètre 'path1' dans 'string Path.Combine(string path1, string path2)'.
#pragma warning disable CS8602 // Déréférencement d'une éventuelle référence null.
                // Both dialogs start in a SimHub folder under the user's documents;
                // CreateDirectory does nothing when the folder already exists.
                string dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SimHub");
#pragma warning restore CS8602 // Déréférencement d'une éventuelle référence null.
#pragma warning restore CS8604 // La valeur de l'argument de référence Null possible pour le paramètre 'path1' dans 'string Path.Combine(string path1, string path2)'.

                Directory.CreateDirectory(dir);

                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();

                saveFileDialog.Filter = "Leds effects profile (*.ledsprofile)|*.ledsprofile";
                saveFileDialog.InitialDirectory = dir;
                // The suggested name joins the group name and the profile name, such as "Any Game
                // - New profile", and passes it through CleanFileName.
                saveFileDialog.FileName = FileOP.CleanFileName(pg!.GroupInfo.Name + " - " + pg.Profile.Name) + ".ledsprofile";

                // Show save file dialog box
                if ((bool)saveFileDialog.ShowDialog()!)
                {
                    // The profile is written as JSON only when the dialog returns true; cancelling
                    // writes nothing.
                    pg!.Profile!.ToJsonFile(saveFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including having no row selected, is reported in a message box and
                // logged with the full exception.
                MessageBox.Show("An error occured while saving shakeit profile.");
                Logging.Current.Error($"Can't save channels profile : {ex.ToString()}");
            }

        }

        private void importProfile_Click(object sender, RoutedEventArgs e)
        {

            try
            {
#pragma warning disable CS8604 // La valeur de l'argument de référence Null possible pour le paramètre 'path1' dans 'string Path.Combine(string path1, string path2)'.
#pragma warning disable CS8602 // Déréférencement d'une éventuelle référence null.
                string dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SimHub");
#pragma warning restore CS8602 // Déréférencement d'une éventuelle référence null.
#pragma warning restore CS8604 // La valeur de l'argument de référence Null possible pour le paramètre 'path1' dans 'string Path.Combine(string path1, string path2)'.

                Directory.CreateDirectory(dir);

                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();

                openFileDialog.Filter = "Leds effects profile (*.ledsprofile)|*.ledsprofile";
                openFileDialog.InitialDirectory = dir;
                openFileDialog.Multiselect = true;

                // Show open file dialog box
                if ((bool)openFileDialog.ShowDialog()!)
                {
                    foreach (var file in openFileDialog.FileNames)
                    {
                        // Each file is deserialized into a profile; a read or parse failure jumps
                        // to the catch, and profiles imported from earlier files stay in place.
                        var importedProfile = file.FromJsonFile<Settings.RGBMatrixProfile>();

                        // On a ProfileId clash the user chooses. Yes replaces the stored profile
                        // with the imported one, No keeps both by giving the import a new Guid,
                        // and Cancel stops the whole import.
                        if (Settings.Profiles.Any(i => i.ProfileId == importedProfile.ProfileId))
                        {
                            var answ = MessageBox.Show("The profile " + importedProfile.Name + " already exists, do you want to overwrite it ? Otherwise a new profile will be created.", "Profile import", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                            switch (answ)
                            {
                                case MessageBoxResult.Cancel:
                                    // Returning skips the remaining files, but the finally block
                                    // still refreshes the list.
                                    return;
                                case MessageBoxResult.Yes:
                                    Settings.RemoveProfile(importedProfile.ProfileId);
                                    Settings.AddProfile(importedProfile);

                                    // If the replaced id belonged to the current profile, no
                                    // profile is left current.
                                    if (Settings.CurrentProfile?.ProfileId == importedProfile.ProfileId)
                                    {
                                        Settings.CurrentProfile = null;
                                    }

                                    break;
                                case MessageBoxResult.No:
                                    importedProfile.ProfileId = Guid.NewGuid();
                                    Settings.AddProfile(importedProfile);
                                    break;
                            }
                        }
                        else
                        {
                            // A profile with a new id is added and made current straight away.
                            Settings.AddProfile(importedProfile);
                            Settings.CurrentProfile = importedProfile;
                        }

                        // With a single file selected, the imported profile becomes current
                        // whichever branch ran, even after an overwrite cleared it.
                        if (openFileDialog.FileNames.Count() == 1)
                        {
                            Settings.CurrentProfile = importedProfile;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occured while saving profile.");
                Logging.Current.Error($"Can't save profile : {ex.ToString()}");
            }
            finally
            {
                // Runs on success, cancel and failure, so the list is rebuilt from
                // Settings.Profiles in each case.
                RefreshList();
            }
        }

        private void editProfile_Click(object sender, RoutedEventArgs e)
        {
#pragma warning disable CS8604 // Existence possible de l'argument de référence null.
            var settings = Settings;
#pragma warning restore CS8604 // Existence possible de l'argument de référence null.

#pragma warning disable CS8600 // Conversion d'un littéral ayant une valeur null ou d'une éventuelle valeur null en type non-nullable.
            // oldp is the stored profile, while the editor receives the JsonClone result, so edits
            // land on that separate object until OK.
            var oldp = (lstProfiles.SelectedItem as ProfileGroup).Profile;
#pragma warning restore CS8600 // Conversion d'un littéral ayant une valeur null ou d'une éventuelle valeur null en type non-nullable.

#pragma warning disable CS8600 // Conversion d'un littéral ayant une valeur null ou d'une éventuelle valeur null en type non-nullable.
            var profile = (lstProfiles.SelectedItem as ProfileGroup).Profile.JsonClone();
#pragma warning restore CS8600 // Conversion d'un littéral ayant une valeur null ou d'une éventuelle valeur null en type non-nullable.

            var editor = new ProfileProperties(profile, settings)
            {
                OK = () =>
                {
                    // On OK only Name, GameCode and Description are copied back to the stored
                    // profile; other edits made in the editor are dropped, and the view is
                    // refreshed to redraw the rows.
                    oldp.Name = profile.Name;
                    oldp.GameCode = profile.GameCode;
                    oldp.Description = profile.Description;

                    model.View.Refresh();
                }
            };

            Configuration.ShowChildWindowEx(this, editor);
        }
    }

    /// <summary>
    /// Groups rows by their GroupInfo property but matches groups by name, so separate GroupInfo
    /// objects for the same game share one header; for example, two profiles with no game manager
    /// both fall under "Any Game".
    /// </summary>
    public class GameGroup : PropertyGroupDescription
    {
        public GameGroup() : base("GroupInfo") { }

        public override bool NamesMatch(object thisgroup, object othergroup)
        {
            var thisg = thisgroup as GroupInfo;
            var other = othergroup as GroupInfo;

            return thisg!.Name == other!.Name;

        }
    }
}
